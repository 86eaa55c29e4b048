/*
 * Kinds of change to a task session element, passed with OnSessionElementChanged.
 */
namespace ALService.Tasks
{
    public enum SessionChangeTypes
    {
        StartTime,
        FinishTime,
        Status,
        Error,
        Created,
        Visibility,
        Progress,
    }
}
