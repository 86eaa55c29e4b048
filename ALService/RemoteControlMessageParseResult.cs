/*
 * Read-only result of parsing a remote control message: an account name, a pascode and a task
 * type, either Unlock or Unknown, each set once in the constructor.
 */
namespace ALService
{
    class RemoteControlMessageParseResult
    {
        public enum TaskType
        {
            Unlock,
            Unknown
        }

        public readonly string AccountName;
        public readonly string Pascode;
        public readonly TaskType m_tasktype;

        public RemoteControlMessageParseResult(string accountName, string pascode, TaskType tasktype)
        {
            AccountName = accountName;
            Pascode = pascode;
            m_tasktype = tasktype;
        }
    }
}
