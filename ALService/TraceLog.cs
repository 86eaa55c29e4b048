using ALService.Properties;
using ALService.Infrastructure;
using EllaVanLib;
using System;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using Microsoft.Win32;

namespace ALService
{
    /// <summary>
    /// Trace log провайдер
    /// </summary>
    public class TraceLog:ITraceLog
    {
        static TraceLog instance = null;
        static readonly object instanceLock = new object();

        TraceLog()
        {            
        }

        /// <summary>
        /// Every access queues another initialization work item; only the first one does the work,
        /// and the rest find the initialized flag set and exit.
        /// </summary>
        public static TraceLog Instance
        {
            get
            {
                lock (instanceLock)
                {
                    if (instance == null)
                    {
                        instance = new TraceLog();
                    }
                    instance.InitTracing();
                    return instance;
                }
            }
        }

        private bool initialized = false;
        private Action unHandledTracing = null;
        private object csInit = new object();
        private readonly object handleLock = new object();

        /// <summary>
        /// Initialization runs off the calling thread so callers never wait on trace setup.
        /// Messages logged before it completes are buffered in unHandledTracing.
        /// </summary>
        private void InitTracing()
        {
            ThreadPool.QueueUserWorkItem((o) =>
            {
                lock (csInit)
                {
                    if (!initialized)
                    {
                        EllaVanLib.TraceHelper.InitTracing();

                        lock (handleLock)
                        {
                            if (unHandledTracing!=null)
                            {
                                // Replays the buffered messages under handleLock, so none is
                                // appended meanwhile; a listener's exception is swallowed as in
                                // HandleAction.
                                try
                                {
                                    unHandledTracing();
                                }
                                catch { }
                            }
                            unHandledTracing = null;

                            initialized = true;
                        }

                        PrintTraceSettings();
                    }
                }
            });
        }

        void PrintTraceSettings()
        {
            TraceInformation(TraceSubsystem.Core,"TraceSettings: {0}",TraceCodes);
        }

        /// <summary>
        /// Runs the action at once if tracing is ready, otherwise queues it. Any exception,
        /// including one thrown by the trace listener, is swallowed so that logging never breaks
        /// the caller.
        /// </summary>
        void HandleAction(Action act)
        {
            try
            {
                lock (handleLock)
                {
                    if (initialized)
                    {
                        act();
                    }
                    else
                    {
                        unHandledTracing += act;
                    }
                }
            }
            catch { }
        }


        /// <summary>
        /// Has an empty body, so every debug trace overload ends here and writes nothing.
        /// </summary>
        public void TraceDebugInformation(Func<string> getMessage)
        {
        }

        /// <summary>
        /// Печатает информационное сообщение в журнал событий
        /// </summary>
        /// <param name="message"></param>
        public void TraceDebugInformation(string format, params object[] args)
        {
            TraceDebugInformation(string.Format(format,args));
        }

        /// <summary>
        /// Печатает информационное сообщение в журнал событий
        /// </summary>
        /// <param name="message"></param>
        public void TraceDebugInformation(string message)
        {
            TraceDebugInformation(() => { return message; });
        }

        /// <summary>
        /// Печатает информационное сообщение в журнал событий
        /// </summary>
        public void TraceInformation(string message)
        {
            TraceInformation(TraceSubsystem.Undefined, message);
        }

        /// <summary>
        /// Печатает информационное сообщение в журнал событий
        /// </summary>
        /// <param name="message"></param>
        public void TraceInformation(string format, params object[] args)
        {
            TraceInformation(TraceSubsystem.Undefined, format,args);
        }

        /// <summary>
        /// Печатает предупреждение в журнал событий
        /// </summary>
        /// <param name="message"></param>
        public void TraceWarning(string message)
        {
            TraceWarning(TraceSubsystem.Undefined, message);
        }

        /// <summary>
        /// Печатает предупреждение в журнал событий
        /// </summary>
        /// <param name="message"></param>
        public void TraceWarning(string format, params object[] args)
        {
            TraceWarning(TraceSubsystem.Undefined, format, args);
        }

        /// <summary>
        /// Печатает предупреждение в журнал событий
        /// </summary>
        /// <param name="ex"></param>
        public void TraceWarning(Exception ex)
        {
            TraceWarning(TraceSubsystem.Undefined, ex);
        }

        /// <summary>
        /// Печатает ошибкау в журнал событий
        /// </summary>
        public void TraceError(string message)
        {
            TraceError(TraceSubsystem.Undefined, message);
        }

        /// <summary>
        /// Печатает ошибкау в журнал событий
        /// </summary>
        public void TraceError(string format, params object[] args)
        {
            TraceError(TraceSubsystem.Undefined, format, args);
        }

        /// <summary>
        /// Печатает ошибкау в журнал событий
        /// </summary>
        public void TraceError(Exception ex)
        {
            TraceError(TraceSubsystem.Undefined, ex);
        }

        #region Subsystem based tracers

        /// <summary>
        /// Печатает информационное сообщение в журнал событий
        /// </summary>
        /// <param name="subsystem">код подсистемы</param>
        /// <param name="message">сообщение</param>
        public void TraceInformation(TraceSubsystem subsystem, string message)
        {
            if (ShouldTrace(subsystem))
            {
                TraceInformation(subsystem.LogRecordPrefix, message);
            }
        }

        /// <summary>
        /// Печатает информационное сообщение в журнал событий
        /// </summary>
        /// <param name="subsystem">код подсистемы</param>
        /// <param name="format"> format string </param>
        /// <param name="args"> arguments </param>
        public void TraceInformation(TraceSubsystem subsystem, string format, params object[] args)
        {
            if (ShouldTrace(subsystem))
            {
                TraceInformation(subsystem.LogRecordPrefix, string.Format(format, args));
            }
        }

        /// <summary>
        /// Печатает предупреждение в журнал событий
        /// </summary>
        /// <param name="subsystem">код подсистемы</param>
        /// <param name="message">сообщение</param>
        public void TraceWarning(TraceSubsystem subsystem, string message)
        {
            if (ShouldTrace(subsystem))
            {
                TraceWarning(subsystem.LogRecordPrefix, message);
            }
        }

        /// <summary>
        /// Печатает предупреждение в журнал событий
        /// </summary>
        /// <param name="subsystem">код подсистемы</param>
        /// <param name="format"> format string </param>
        /// <param name="args"> arguments </param>
        public void TraceWarning(TraceSubsystem subsystem, string format, params object[] args)
        {
            if (ShouldTrace(subsystem))
            {
                TraceWarning(subsystem.LogRecordPrefix, string.Format(format, args));
            }
        }

        /// <summary>
        /// Печатает предупреждение в журнал событий
        /// </summary>
        /// <param name="subsystem">код подсистемы</param>
        /// <param name="ex">сообщение об ошибке</param>
        public void TraceWarning(TraceSubsystem subsystem, Exception ex)
        {
            if (ShouldTrace(subsystem))
            {
                TraceWarning(subsystem.LogRecordPrefix,ex.ToString());
            }
        }

        /// <summary>
        /// Печатает ошибкау в журнал событий
        /// </summary>
        /// <param name="subsystem">код подсистемы</param>
        /// <param name="message">сообщение</param>
        public void TraceError(TraceSubsystem subsystem, string message)
        {
            if (ShouldTrace(subsystem))
            {
                TraceError(subsystem.LogRecordPrefix, message);
            }
        }

        /// <summary>
        /// Печатает ошибкау в журнал событий
        /// </summary>
        /// <param name="subsystem">код подсистемы</param>
        /// <param name="format"> format string </param>
        /// <param name="args"> arguments </param>
        public void TraceError(TraceSubsystem subsystem, string format, params object[] args)
        {
            if (ShouldTrace(subsystem))
            {
                TraceError(subsystem.LogRecordPrefix, string.Format(format, args));
            }
        }

        /// <summary>
        /// Печатает ошибку в журнал событий
        /// </summary>
        /// <param name="subsystem">код подсистемы</param>
        /// <param name="ex">сообщение об ошибке</param>
        public void TraceError(TraceSubsystem subsystem, Exception ex)
        {
            if (ShouldTrace(subsystem))
            {
                TraceError(subsystem.LogRecordPrefix, ex.ToString());
            }
        }
        #endregion

        #region Core trace funckions

        /// <summary>
        /// The subsystem prefix is prepended to the message text.
        /// </summary>
        void TraceInformation(string prefix, string message)
        {
            HandleAction(() =>
            {
                System.Diagnostics.Trace.TraceInformation(prefix + message);
            });
        }

        void TraceWarning(string prefix, string message)
        {
            HandleAction(() =>
            {
                System.Diagnostics.Trace.TraceWarning(prefix + message);
            });
        }

        void TraceError(string prefix, string message)
        {
            HandleAction(() =>
            {
                System.Diagnostics.Trace.TraceError(prefix + message);
            });
        }
        #endregion

        #region Trace settings utils

        /// <summary>
        /// Read trace settings from registry
        /// </summary>
        private SubsystemCodes TraceCodes
        {
            get
            {
                try
                {
                    var keyName = DB_Utils.GetOrCreateWorkedRegistryKey("EllaVan\\"+Resources.ProductCode,Registry.LocalMachine).ToString();
                    return (SubsystemCodes)Registry.GetValue(keyName,
                                                             "trace_settings",
                                                             SubsystemCodes.Default);
                }
                catch (Exception ex)
                {
                    // Uses Trace directly, because going through TraceWarning would call
                    // ShouldTrace and come back here.
                    Trace.TraceWarning("Failed to get trace settings. Exception: {0}", ex);
                    return SubsystemCodes.Default;
                }
            }
        }

        /// <summary>
        /// Can trace in this subsystem?
        /// </summary>
        /// <param name="subsystem">subsystem to check</param>
        /// <returns>Is tracing enabled in this subsystem</returns>
        bool ShouldTrace(TraceSubsystem subsystem)
        {
            // A subsystem is traced only when all of its bits are enabled in the settings.
            return (subsystem.SubsystemNumber & TraceCodes) == subsystem.SubsystemNumber;
        }
        #endregion
    }
}
