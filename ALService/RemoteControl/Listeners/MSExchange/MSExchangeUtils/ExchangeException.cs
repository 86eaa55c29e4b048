/*
 * An exception that carries only a message and adds nothing beyond Exception.
 */
using System;

namespace ALService.RemoteControl.Listeners.MSExchange.MSExchangeUtils
{
    public class ExchangeException : Exception
    {
        public ExchangeException(string message)
            : base(message)
        {
            
        }
    }
}
