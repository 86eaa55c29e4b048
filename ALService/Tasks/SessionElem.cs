/*
 * Base record for a session or task entry; the constructor takes its Id from the session manager
 * and passes the new element to SessionManager.Instance.SubscribeOnChange. The StartTime, Status,
 * FinishTime and ErrorText setters each raise SomethingChanged with the matching change type,
 * while the other properties change silently. Setters are internal, so only this assembly moves an
 * element through its states.
 */
using System;
using System.ServiceModel;
using System.Xml.Serialization;
using ALService.Examination.Results;
using ALService.Infrastructure;
using ALService.RemoteControl.Listeners.MSExchange.MSExchangeUtils.MIMEParser;

namespace ALService.Tasks
{
    public class SessionElem
    {
        DateTime? startTime;
        DateTime? finishTime;
        TaskStatuses status;
        string errorText;

        ThreadSafetyEventProxy<SessionChangedEventArgs> somethingChanged =
            new ThreadSafetyEventProxy<SessionChangedEventArgs>(false);

        /// <summary>
        /// Every constructor path runs this, so each element has its Id and is handed to the
        /// session manager before any change event is raised.
        /// </summary>
        public SessionElem()
        {
            Id = SessionManager.Instance.NextSessionID;
            SessionManager.Instance.SubscribeOnChange(this);
        }

        /// <summary>
        /// Created is raised after Type, SID and Text are set but before StartTime and Status, so
        /// listeners see the creation first and then one event per value.
        /// </summary>
        public SessionElem(TaskTypes type, DateTime startTime, TaskStatuses status, string sid, string text) : this()
        {
            Type = type;
            SID = sid;
            Text = text;
            RaiseSomethingChanged(SessionChangeTypes.Created);
            StartTime = startTime;
            Status = status;
        }

        public int Id { get; set; }

        public DateTime? StartTime 
        {
            get
            {
                return startTime;
            }   
            internal set
            {
                startTime = value;
                RaiseSomethingChanged(SessionChangeTypes.StartTime);
            }
        }

        public TaskStatuses Status 
        { 
            get
            {
                return status;
            }
            internal set 
            {
                status = value;
                RaiseSomethingChanged(SessionChangeTypes.Status);
            } 
        }

        public DateTime? FinishTime 
        {
            get
            {
                return finishTime;
            }
            internal set
            {
                finishTime = value;
                RaiseSomethingChanged(SessionChangeTypes.FinishTime);
            }
        }

        public string ErrorText 
        {
            get
            {
                return errorText;
            }
            internal set
            {
                errorText = value;
                RaiseSomethingChanged(SessionChangeTypes.Error);
            }
        }

        public TaskTypes Type { get; internal set; }

        public string ComputerName { get; internal set; }

        public string SID { get; internal set; }
        
        public string CallerSid { get; internal set; }

        public string Text { get; set; }

        public string Description { get; set; }

        internal event EventHandler<SessionChangedEventArgs> SomethingChanged
        {
            // Handlers are kept in the proxy rather than a plain delegate field; adding and
            // removing go straight to it.
            add
            {
                somethingChanged.Event += value;
            }
            remove
            {
                somethingChanged.Event -= value;
            }

        }

        protected void RaiseSomethingChanged(SessionChangeTypes changeType)
        {
            // Each change creates new event args that carry this element and the change type.
            somethingChanged.RaiseEvent(this, new SessionChangedEventArgs(this, changeType));
        }
    }
}
