/*
 * Contract for a message source that is started and stopped explicitly and raises OnMessageArrived
 * with MessageEventArgs.
 */
using System;

namespace ALService.RemoteControl.Listeners
{
    interface IMessageListener
    {
        void StartListening();

        void StopListening();

        event EventHandler<MessageEventArgs> OnMessageArrived;
    }
}
