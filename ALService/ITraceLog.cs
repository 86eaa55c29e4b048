/*
 * Tracing interface with warning, error and information levels, each tagged with a TraceSubsystem.
 * Overloads take a composite format with arguments or a plain message, and warnings can also take
 * an exception.
 */
using System;
using ALService.Infrastructure;

namespace ALService
{
    internal interface ITraceLog
    {
        void TraceWarning(TraceSubsystem subsystem, string message, params object[] args);
        void TraceWarning(TraceSubsystem subsystem, Exception ex);
        void TraceWarning(TraceSubsystem subsystem, string message);
        void TraceError(TraceSubsystem subsystem, string format, params object[] args);
        void TraceError(TraceSubsystem subsystem, string format);
        void TraceInformation(TraceSubsystem subsystem, string message, params object[] args);
        void TraceInformation(TraceSubsystem subsystem, string message);
    }

}
