/*
 * Exception that only passes its message string to the base Exception.
 */
using System;

namespace ALService.RemoteControl.Listeners.MSExchange.MSExchangeUtils.MIMEParser
{
    public class MIMEParserException : Exception
    {
        public MIMEParserException(string s) : base(s)
        {
        }
    }
}
