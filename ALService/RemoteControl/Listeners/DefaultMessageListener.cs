/*
 * Polls a message source on a BackgroundWorker thread and raises OnMessageArrived for each
 * message, attaching a responder. Subclasses supply fetching (GetMessages), parsing (ParseMessage)
 * and the reply channel (GetResponser). StartListening starts the worker loop; after waiting for a
 * license, each pass fetches all messages, parses and raises them one at a time, then sleeps a
 * minute. One bad message is logged and skipped; a failed fetch is logged and retried after
 * restartTimeout. StopListening only requests cancellation, which the loop sees at its next check,
 * after any sleep in progress.
 */
#region Using
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using ALService.Infrastructure;
using ALService.RemoteControl.Senders;
#endregion

namespace ALService.RemoteControl.Listeners
{
    abstract class DefaultMessageListener<MessageType> : BackgroundWorker, IMessageListener
    {
        private const int restartCount = 1;

        /// <summary>
        /// Both waits are one minute: restartTimeout follows a failed pass and listenTimeout a
        /// successful one.
        /// </summary>
        private readonly TimeSpan restartTimeout = TimeSpan.FromMinutes(1);
        private readonly TimeSpan listenTimeout = TimeSpan.FromMinutes(1);

        private ThreadSafetyEventProxy<MessageEventArgs> onMessageArrived = new ThreadSafetyEventProxy<MessageEventArgs>(false);

        public DefaultMessageListener(RemoteControlSettings settings)
        {
            // Without this, the CancelAsync call in StopListening would throw
            // InvalidOperationException.
            this.WorkerSupportsCancellation = true;


            this.Settings = settings;
        }

        protected RemoteControlSettings Settings { get; set; }

        public void StartListening()
        {
            TraceLog.Instance.TraceInformation(TraceSubsystem.RemoteControl, "Start listening {0}", this.Settings.Account);

            // RunWorkerAsync throws InvalidOperationException if the worker is already running, so
            // StartListening must not be called twice without the loop having ended.
            this.RunWorkerAsync(restartCount);
        }

        public void StopListening()
        {
            TraceLog.Instance.TraceInformation(TraceSubsystem.RemoteControl, "Stop listening {0}", this.Settings.Account);

            this.CancelAsync();
        }

        private void RaiseOnMessageArrived(MessageEventArgs eventArgs)
        {
            try
            {
                // A responder is built for each message from the current settings. Errors from it
                // or from any handler are logged here, so the remaining messages in the batch are
                // still raised.
                this.onMessageArrived.RaiseEvent(this, eventArgs.WithRespondent(this.GetResponser(this.Settings, eventArgs)));
            }
            catch(Exception exc)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.RemoteControl, exc);
            }
        }

        public event EventHandler<MessageEventArgs> OnMessageArrived
        {
            add { this.onMessageArrived.Event += value; }

            remove { this.onMessageArrived.Event -= value; }
        }

        protected abstract ISender GetResponser(RemoteControlSettings settings, MessageEventArgs message);

        protected abstract MessageEventArgs ParseMessage(MessageType message);

        protected abstract IEnumerable<MessageType> GetMessages(RemoteControlSettings settings);

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            while (!this.CancellationPending)
            {
                // Blocks before every poll until a license is available.
                License.LicenseManager.Instance.WaitForLicense();

                try
                {
                    // get new messages
                    var messages = this.GetMessages(this.Settings).Where(x => x != null);

                    messages.ToList().ForEach(x =>
                    {

                        try
                        {
                            TraceLog.Instance.TraceInformation(TraceSubsystem.RemoteControl, "Parsing");


                            this.RaiseOnMessageArrived(this.ParseMessage(x));
                        }
                        catch (Exception exc)
                        {
                            TraceLog.Instance.TraceWarning(TraceSubsystem.RemoteControl, exc);
                        }
                    });
                        
                    // Thread.Sleep ignores cancellation, so a stop request takes effect only after
                    // this wait.
                    Thread.Sleep(this.listenTimeout);
                }
                catch (Exception exc)
                {
                    TraceLog.Instance.TraceWarning(TraceSubsystem.RemoteControl, exc);

                    TraceLog.Instance.TraceInformation(TraceSubsystem.RemoteControl, "Listener will be restarted after {0} minutes", this.restartTimeout);

                    Thread.Sleep(this.restartTimeout);
                }
            }
        }
    }
}
