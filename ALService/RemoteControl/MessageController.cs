/*
 * Turns incoming remote-control messages into account-unlock tasks and answers each sender.
 * ChangeSettings swaps the active listener set under a lock, and each listener raises
 * OnMessageArrived. That handler reads the current settings under the same lock, parses the body
 * and compares the passcode with the confirmation password. A matching unlock request is queued
 * with the scheduler and polled once a second until it reaches Done or Error, and then the sender
 * gets a reply. Any exception during handling is traced, and its message is sent back as the
 * reply.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ALService.Infrastructure;
using ALService.Tasks;

namespace ALService.RemoteControl
{
    class MessageController
    {
        private readonly IInternalSheduler m_sheduler;
        private readonly IRemoteControlMessageParser m_msgParser;
        private readonly ITraceLog m_traceLog;
        private RemoteControlSettings m_settings;

        /// <summary>
        /// csListeners guards both this list and m_settings, so a message handler never sees a
        /// half-applied settings change.
        /// </summary>
        private List<Listeners.IMessageListener> listeners = new List<Listeners.IMessageListener>();
        private readonly object csListeners = new object();

        private global::ALService.RemoteControl.Listeners.Factory.ListenersFactory factory =
                new Listeners.Factory.ListenersFactory();


        /// <summary>
        /// Uses the process-wide scheduler and trace log; the other constructor takes them as
        /// arguments.
        /// </summary>
        public MessageController()
        {
            m_sheduler = Scheduler.TheInstance;
            m_traceLog = TraceLog.Instance;
            m_msgParser = new RemoteControlMessageParser();
        }
        public MessageController(IInternalSheduler sheduler, IRemoteControlMessageParser msgParser, ITraceLog traceLog)
        {
            m_sheduler = sheduler;
            m_traceLog = traceLog;
            m_msgParser = msgParser;
        }

        public void ChangeSettings(RemoteControlSettings settings)
        {
            lock (csListeners)
            {
                m_settings = settings;
                // Old listeners are unsubscribed before they are stopped, so anything they raise
                // while shutting down no longer reaches this controller.
                listeners.ForEach(x => x.OnMessageArrived -= OnMessageArrived);
                listeners.ForEach(x => x.StopListening());
                // When remote control is disabled, nothing new starts, and the stopped listeners
                // stay in the list until the next call.
                if (!settings.IsEnabled) return;
                listeners = factory.GetListeners(settings).ToList();
                listeners.ForEach(x => x.OnMessageArrived += OnMessageArrived);
                listeners.ForEach(x => x.StartListening());
            }
        }

        private void OnMessageArrived(object source, MessageEventArgs e)
        {
            try
            {
                RemoteControlSettings settings;
                lock (csListeners)
                {
                    // Only the reference is copied under the lock, so the rest of the handling
                    // uses one consistent settings object without holding the lock.
                    settings = m_settings;
                }

                if (!settings.IsEnabled)
                {
                    // A message that arrives after remote control was switched off gets the same
                    // reply as a request with no passcode.
                    e.Respondent.Response(RemoteControlStrings.WrongRequest, RemoteControlStrings.NoPassword);
                    return;
                }
                string sender = e.From.FirstOrDefault();


                // The placeholders are out of order on purpose: {2} is IsHtml, {1} is the subject
                // (or "null"), and {0} is the body.
                m_traceLog.TraceInformation(TraceSubsystem.Extended, "Is html: {2}\nMessage arrived {1} {0}", e.Body, e.Subject ?? "null", e.IsHtml);


                RemoteControlMessageParseResult parsedMessage = m_msgParser.Parse(e.Body, e.IsHtml);

                // Only "***" or an empty pair of brackets is logged, so the passcode itself never
                // reaches the trace.
                m_traceLog.TraceWarning(TraceSubsystem.RemoteControl, "passcode: [" + (string.IsNullOrEmpty(parsedMessage.Pascode) ? "" : "***") + "]");

                if (parsedMessage.m_tasktype == RemoteControlMessageParseResult.TaskType.Unlock)
                {
                    string account = parsedMessage.AccountName;
                    string confPassword = settings.ConfirmationPassword;

                    if (parsedMessage.Pascode.Equals(confPassword))
                    {
                        m_traceLog.TraceInformation(TraceSubsystem.RemoteControl, "Command on unlock {0} from {1}",
                                    account, string.IsNullOrEmpty(sender) ? "<unknown>" : sender);

                        UnlockAccount(e, sender, account);
                    }
                    else
                    {
                        m_traceLog.TraceWarning(TraceSubsystem.RemoteControl,
                        RemoteControlStrings.WrongPassword, account);

                        e.Respondent.Response(
                        string.Format(RemoteControlStrings.WrongPasswordTitle, account),
                        string.Format(RemoteControlStrings.WrongPassword, account));
                    }
                }
                else
                {
                    // A request that is not an unlock gets a NoAccount reply when the parser found
                    // no account name, and a NoPassword reply otherwise.
                    if (parsedMessage.AccountName == "")
                    {
                        m_traceLog.TraceWarning(TraceSubsystem.RemoteControl, RemoteControlStrings.NoAccount);
                        e.Respondent.Response(RemoteControlStrings.WrongRequest, RemoteControlStrings.NoAccount);
                    }
                    else
                    {
                        m_traceLog.TraceWarning(TraceSubsystem.RemoteControl, RemoteControlStrings.NoPassword);
                        e.Respondent.Response(RemoteControlStrings.WrongRequest, RemoteControlStrings.NoPassword);
                    }
                }
            }
            catch (Exception ex)
            {
                m_traceLog.TraceWarning(TraceSubsystem.RemoteControl, ex);
                e.Respondent.Response(ex.Message);
            }
        }


        private void UnlockAccount(MessageEventArgs e, string from, string account)
        {
            // The account name is turned into a SID string before queuing, so a name that cannot
            // be resolved throws and is answered by the handler's catch block.
            int id = m_sheduler.AddTaskAndGetID(TaskTypes.Unlock, new System.Security.Principal.NTAccount(account).GetSid(null).Value, string.Empty, from);
            // An id of 0 means no task was queued, and the sender then gets no reply, only a trace
            // entry.
            if (id == 0)
            {
                m_traceLog.TraceWarning(TraceSubsystem.RemoteControl, "Failed to unlock");
                return;
            }

            TaskStatuses statuses = WaitForTaskEnd(id);
            if (statuses == TaskStatuses.Done)
            {
                e.Respondent.Response(
                    string.Format(RemoteControlStrings.UnlockedTitle, account),
                    string.Format(RemoteControlStrings.Unlocked, account));
            }
            else
            {
                // On Error, the scheduler's session element supplies the failure text for the
                // reply.
                var elem = m_sheduler.GetSessionElem(id);
                e.Respondent.Response(string.Format(RemoteControlStrings.WrongPasswordTitle, account),
                    string.Format("{0}", elem.ErrorText));
            }

        }

        /// <summary>
        /// Blocks the calling listener thread with no timeout: any status other than Done or Error
        /// sleeps one second and polls again.
        /// </summary>
        private TaskStatuses WaitForTaskEnd(int id)
        {
            TaskStatuses taskStatuses;

            do //just wait compliting task
            {
                taskStatuses = m_sheduler.GetTaskStatus(id);
                if (taskStatuses == TaskStatuses.Done)
                {
                    break;
                }
                if (taskStatuses == TaskStatuses.Error)
                {
                    break;
                }

                System.Threading.Thread.Sleep(1000);
            } while (true);

            return taskStatuses;
        }
    }
}
