/*
 * Declares a task-layer exception that carries only a message.
 */
namespace ALService.Tasks
{
    using System;
    using global::ALService.Security;

    class PwdLastSetException : Exception
    {
        public PwdLastSetException(string message)
            : base(message)
        {

        }
    }
}
