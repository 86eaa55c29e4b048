using System;
using System.Collections.Generic;
using ALService.RemoteControl.Senders;

namespace ALService.RemoteControl
{
    /// <summary>
    /// A remote-control message that a listener received, with the sender that answers it.
    /// </summary>
    class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(string body, string subject, IEnumerable<string> from, IEnumerable<string> to, bool isHtml)
        {
            Body = body;
            Subject = subject;
            From = from;
            To = to;
            IsHtml = isHtml;
        }

        public string Body { get; private set; }
        public string Subject { get; private set; }
        public IEnumerable<string> From { get; private set; }
        public IEnumerable<string> To { get; private set; }
        public bool IsHtml { get; private set; }
        public ISender Respondent { get; private set; }

        public MessageEventArgs WithRespondent(ISender respondent)
        {
            Respondent = respondent;
            return this;
        }
    }
}
