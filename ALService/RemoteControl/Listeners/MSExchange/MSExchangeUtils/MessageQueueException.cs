/*
 * Wraps an inner exception with a message so callers can catch one specific type.
 */
using System;

namespace ALService.RemoteControl.Listeners.MSExchange.MSExchangeUtils
{
    public class MessageQueueException : Exception
    {
        public MessageQueueException(string message,Exception innerEx):base(message,innerEx)
        {

        }
    }
}
