using System;

namespace ALService.Tasks
{
    class SessionChangedEventArgs:EventArgs
    {
        public SessionElem SessionElem { get; private set; }
        public SessionChangeTypes ChangeType { get; private set; }
        public SessionChangedEventArgs(SessionElem elem, SessionChangeTypes changeType)
        {
            this.SessionElem = elem;
            this.ChangeType = changeType;
        }
    }
}
