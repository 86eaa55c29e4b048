/*
 * Models an investigation as a tree of result nodes, each a SessionElem whose property changes
 * raise events. A step normally runs through a DoChildAction overload, which creates a child node,
 * runs a delegate with it and sets the child's final status from the result, a fail predicate or a
 * thrown exception. FinishedWithError can push errors up through Parent. StopExecution and Cancel
 * make later DoChildAction calls on a node, or under a cancelled ancestor, do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Principal;
using System.Text.RegularExpressions;
using ALService.Infrastructure;
using ALService.Tasks;

namespace ALService.Examination.Results
{
    public class InvestigationResult : SessionElem, IDeserializationCallback
    {
        bool stop;
        /// <summary>
        /// Set by Cancel; unlike the stop flag, it also makes Canceled true for every descendant.
        /// </summary>
        bool canceled;
        string exceptionMessage = "";
        bool isShownResult = true;

        internal List<InvestigationResult> InnerResults { get; set; }
        /// <summary>
        /// A new list on each read, so callers can enumerate while steps keep adding children; the
        /// nodes themselves are shared, not copied.
        /// </summary>
        public List<InvestigationResult> InnerResultsCopy
        {
            get
            {
                return InnerResults.ToList();
            }
        }

        public InvestigationResult Parent { get; set; }

        public bool IsShownResult
        {
            get
            {
                return isShownResult;
            }
            set
            {
                isShownResult = value;
                RaiseSomethingChanged(SessionChangeTypes.Visibility);
            }
        }

        public string ExceptionMessage
        {
            get
            {
                return exceptionMessage;
            }
            internal set
            {
                exceptionMessage = value;
                RaiseSomethingChanged(SessionChangeTypes.Error);
            }
        }

        public InvestigationException Error { get; internal set; }

        /// <summary>
        /// The base constructor has already assigned the Id and passed this node to the session
        /// manager, so the Visibility event raised by the IsShownResult setter here is already
        /// observable.
        /// </summary>
        public InvestigationResult()
        {
            Type = TaskTypes.Investigate;
            IsShownResult = true;
            InnerResults = new List<InvestigationResult>();
        }

        public InvestigationResult MakeText()
        {
            FinishTime = DateTime.Now;
            Status = TaskStatuses.Text;
            return this;
        }

        /// <summary>
        /// A node already in Error is left untouched, so a later success call cannot hide an
        /// earlier failure.
        /// </summary>
        public InvestigationResult FinishedSuccessfull()
        {
            if (Status == TaskStatuses.Error)
            {
                return this;
            }
            FinishTime = DateTime.Now;
            Status = TaskStatuses.Done;
            return this;
        }

        public InvestigationResult SetWarning()
        {
            Status = TaskStatuses.Warning;
            FinishTime = DateTime.Now;
            return this;
        }

        /// <summary>
        /// Order matters: a stop error halts this node, and a parent-chain stop is pushed upward
        /// with StopChain added before this node's own status is written. The status starts as
        /// Error and is then overridden by the exception's flags, with Warning winning over Done.
        /// When asked, the same exception is also sent to the parent, so a parent can be called
        /// twice.
        /// </summary>
        public InvestigationResult FinishedWithError(InvestigationException ex)
        {
            FinishTime = DateTime.Now;
            Error = ex;
            if (ex.IsStopError)
            {
                IsShownResult = true;
                StopExecution();
            }
            if (ex.StopParentChain && Parent != null)
            {
                Parent.FinishedWithError(new InvestigationException(ex, ex.FailType | FailType.StopChain));
            }
            ErrorText = ex.Message;
            ExceptionMessage = ex.InnerException != null ? ex.InnerException.Message : ex.Message;
            Status = TaskStatuses.Error;
            if (ex.IsOk)
            {
                Status = TaskStatuses.Done;
            }
            if (ex.IsWarning)
            {
                Status = TaskStatuses.Warning;
            }
            if (Parent != null && ex.SendToParents)
            {
                Parent.FinishedWithError(ex);
            }
            return this;
        }

        void RaiseOnCreate()
        {
            RaiseSomethingChanged(SessionChangeTypes.Created);
        }

        /// <summary>
        /// The initializer creates the node as Scheduled with no finish time; Created is raised
        /// only afterwards, then StartTime and the requested status follow, so listeners see
        /// creation before the start.
        /// </summary>
        internal static T CreateInvestigationResult<T>(string sid, string compName, string text, string callerSid, InvestigationResult parent = null, TaskStatuses status = TaskStatuses.Running)
            where T : InvestigationResult, new()
        {

            var inner = new T
            {
                SID = sid,
                Parent = parent,
                ComputerName = compName,
                Text = text,
                CallerSid = callerSid,
                FinishTime = default(DateTime?),
                Status = TaskStatuses.Scheduled,
            };
            inner.RaiseOnCreate();
            inner.StartTime = DateTime.Now;
            inner.Status = status;
            return inner;
        }

        public T CreateInnerResult<T>(string text)
            where T : InvestigationResult, new()
        {
            // The child copies this node's SID, computer name and caller SID, gets this node as
            // Parent and is appended after any existing children.
            var inner = InvestigationResult.CreateInvestigationResult<T>(SID, ComputerName, text, CallerSid, this);
            InnerResults.Add(inner);
            return inner;
        }

        /// <summary>
        /// Adds a leading \\ unless the name already starts with a backslash: srv01 becomes
        /// \\srv01, and \\srv01 is kept as is. A null ComputerName makes Regex.IsMatch throw.
        /// </summary>
        public string UNCComputerName
        {
            get
            {
                if (Regex.IsMatch(ComputerName, @"^\\"))
                {
                    return ComputerName;
                }
                return @"\\" + ComputerName;
            }
        }

        /// <summary>
        /// Resets children, error and status for a rerun; FinishTime becomes DateTime.MinValue
        /// rather than null, and the stop and cancel flags stay as they were.
        /// </summary>
        public InvestigationResult CleanStatus()
        {
            InnerResults.Clear();
            ExceptionMessage = "";
            Error = null;
            Status = TaskStatuses.Running;
            FinishTime = default(DateTime);
            return this;
        }

        public TResult Cast<TResult>()
            where TResult : InvestigationResult
        {
            return this as TResult;
        }

        /// <summary>
        /// Translates the account name to a SID and compares the two; an unknown name or any other
        /// translation failure is traced and reported as false.
        /// </summary>
        public static bool CompareNameWithSid(string name, SecurityIdentifier sid)
        {
            try
            {
                SecurityIdentifier ntIdentity =
                    (SecurityIdentifier)(new NTAccount(name)).Translate(typeof(SecurityIdentifier));

                return ntIdentity.Equals(sid);
            }
            catch (Exception ex)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.Examination, ex);
                return false;
            }
        }

        /// <summary>
        /// The child is created before the action runs, so it is in the tree while it works. A
        /// stopped or cancelled node skips everything and leaves exprResult at its default. With
        /// finishMessage "Found {0} sessions" and a result of 3, the child's text becomes "Found 3
        /// sessions". A true failPredicate finishes the child with failType and failMessage; any
        /// exception, including one from formatting, finishes it with exceptionFailType.
        /// </summary>
        public InvestigationResult DoChildAction<TChild, TResult>(Func<TChild, TResult> childAction, string text,
            out TResult exprResult,
            Func<TResult, bool> failPredicate = null,
            string failMessage = "",
            string finishMessage = "",
            FailType exceptionFailType = FailType.StopChain | FailType.SendErrorToParents,
            FailType failType = FailType.Ok,
            bool showResult = true,
            bool isWarning = false)
            where TChild : InvestigationResult, new()
        {
            exprResult = default(TResult);
            if (!CanContinue || Canceled)
            {
                return this;
            }

            var inner = this.CreateInnerResult<TChild>(text);
            try
            {
                // Hidden when showResult is false; otherwise the child copies the visibility of
                // this node's Parent, not of this node, and a root node's children are shown.
                inner.IsShownResult = showResult ? (Parent != null ? Parent.IsShownResult : true) : false;
                inner.Status = TaskStatuses.Running;
                exprResult = childAction(inner);

                if (!string.IsNullOrEmpty(finishMessage))
                {
                    inner.Text = string.Format(finishMessage, exprResult);
                }

                if (failPredicate != null && failPredicate(exprResult))
                {

                    inner.Text = string.Format(failMessage, exprResult);                    
                    inner.FinishedWithError(new InvestigationException("", null, failType));
                }
                else if (isWarning)
                {
                    inner.SetWarning();
                }
                else
                {
                    inner.FinishedSuccessfull();
                }
            }
            catch (Exception ex)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.Examination, ex);
                inner.FinishedWithError(new InvestigationException(ex, exceptionFailType));
            }
            return this;
        }

        public InvestigationResult DoChildAction<TResult>(Func<TResult> childAction, string text, out TResult exprResult,
            Func<TResult, bool> failPredicate = null,
            string failMessage = "",
            string finishMessage = "",
            FailType exceptionFailType = FailType.StopChain | FailType.SendErrorToParents,
            FailType failType = FailType.Ok,
            bool showResult = true,
            bool isWarning = false)
        {
            Func<InvestigationResult, TResult> action = x => childAction();
            return DoChildAction(action, text, out exprResult, failPredicate, failMessage, finishMessage, exceptionFailType
                , failType, showResult, isWarning);
        }

        public InvestigationResult DoChildAction<TChild>(Action<TChild> action, string text,
            string finishMessage = "",
            FailType exceptionFailType = FailType.StopChain | FailType.SendErrorToParents,
            bool isShown = true,
            bool isWarning = false)
            where TChild : InvestigationResult, new()
        {
            // A dummy object is returned so the Action fits the Func-based overload; with no fail
            // predicate, only an exception can fail the step.
            Func<TChild, object> childAction = (TChild x) => { action(x); return new object(); };
            object exprResult;

            return this.DoChildAction<TChild, object>(childAction, text, out exprResult, null, "", finishMessage, exceptionFailType
                , showResult: isShown, isWarning: isWarning);
        }

        public InvestigationResult DoChildAction(Action<InvestigationResult> action, string text,
            string finishMessage = "",
            FailType exceptionFailType = FailType.StopChain | FailType.SendErrorToParents,
            bool isShown = true,
            bool isWarning = false,
            bool canContinue = false)
        {
            return this.DoChildAction<InvestigationResult>(action, text, finishMessage, canContinue ? FailType.Continue : exceptionFailType, isShown, isWarning);
        }

        public InvestigationResult DoChildAction(Action action, string text,
            FailType exceptionFailType = FailType.StopChain | FailType.SendErrorToParents,
            bool isShown = true,
            bool isWarning = false)
        {
            Action<InvestigationResult> childAction = (InvestigationResult x) => action();

            return this.DoChildAction<InvestigationResult>(childAction, text, exceptionFailType: exceptionFailType, isShown: isShown, isWarning: isWarning);
        }

        public InvestigationResult DoChildAction(string text, 
            FailType exceptionFailType = FailType.StopChain | FailType.SendErrorToParents, 
            bool isShown = true,
            bool isWarning = false)
        {

            // Runs an empty action, so the step only records its text as a finished child.
            return DoChildAction(() => { }, text, exceptionFailType, isShown: isShown, isWarning: isWarning);
        }

        public InvestigationResult DoChildAction(string text, bool _canContinue)
        {
            return DoChildAction(x => { }, text, canContinue: _canContinue);
        }

        /// <summary>
        /// Unlike the others, this overload returns the new child instead of this, so callers can
        /// nest further steps under it; the result is null when this node is stopped or cancelled.
        /// nodataType is passed as the exception fail type.
        /// </summary>
        public InvestigationResult DoChildAction(string text, FailType nodataType)
        {
            InvestigationResult child;
            DoChildAction<InvestigationResult, InvestigationResult>(x => x, text, out child, exceptionFailType: nodataType);
            return child;
        }

        /// <summary>
        /// Reflects only this node's own stop flag, not any ancestor's.
        /// </summary>
        protected bool CanContinue
        {
            get
            {
                return !stop;
            }
        }

        public void StopExecution()
        {
            stop = true;
            FinishTime = System.DateTime.Now;
        }

        public void Cancel()
        {
            canceled = true;
            FinishTime = System.DateTime.Now;
        }

        /// <summary>
        /// Walks up the Parent chain, so cancelling a root makes Canceled true for all its
        /// descendants.
        /// </summary>
        public bool Canceled
        {
            get
            {
                if (Parent != null)
                {
                    return canceled || Parent.Canceled;
                }
                return canceled;
            }
        }

        /// <summary>
        /// The text node is appended first and, when before is given, moved to before's index so it
        /// sits just ahead of it. before must be a direct child; otherwise IndexOf returns -1 and
        /// Insert throws after the node was already removed.
        /// </summary>
        public InvestigationResult AddText(string text, InvestigationResult before = null)
        {
            var inner = CreateInnerResult<InvestigationResult>(text);
            if (before != null)
            {
                InnerResults.Remove(inner);
                int index = InnerResults.IndexOf(before);
                InnerResults.Insert(index, inner);
            }
            inner.MakeText();
            return this;
        }


        /// <summary>
        /// Converts to UTC first and wraps the tick count in ## markers; a UTC time of
        /// 638000000000000000 ticks gives "##638000000000000000##".
        /// </summary>
        public static string GetDateTimeFormat(DateTime dateTime)
        {
            return "##" + dateTime.ToUniversalTime().Ticks + "##";
        }

        /// <summary>
        /// Serializers that skip constructors can leave InnerResults null, so an empty list is
        /// restored to keep CreateInnerResult and InnerResultsCopy from throwing.
        /// </summary>
        public void OnDeserialization(object sender)
        {
            if (InnerResults == null)
            {
                InnerResults = new List<InvestigationResult>();
            }
        }
    }
}
