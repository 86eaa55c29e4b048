using System;
using System.Security.Principal;
using ALService.Entities.ALInfos;
using ALService.Examination.Results;
using ALService.Infrastructure;
using ALService.Plugins;

namespace ALService.Examination
{
    public abstract class DefaultInvestigator<TResult> : IInvestigator, IPlugin
        where TResult : InvestigationResult, new()
    {
        protected abstract string TaskDescription { get; }

        public abstract InvestigationResult ControlledInvestigate(TResult result, SecurityIdentifier sid, string computerName, SecurityIdentifier caller);

        /// <summary>
        /// Returns null without creating a child result when the validator refuses or the parent is
        /// canceled.
        /// </summary>
        public InvestigationResult Investigate(SecurityIdentifier sid, string computerName, SecurityIdentifier caller, InvestigationResult parent)
        {
            if (!Validator.CanExecute() || parent.Canceled)
                return null;

            TResult result = parent.CreateInnerResult<TResult>(TaskDescription);
            InvestigationResult resultCtrl;
            try
            {
                resultCtrl = ControlledInvestigate(result, sid, computerName, caller);
            }
            catch (Exception ex)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.Examination, ex);

                // An exception from the subclass becomes a warning on the child result and is
                // passed to the parents; it is not rethrown.
                resultCtrl = result.FinishedWithError(new InvestigationException(ex, FailType.Warning | FailType.SendErrorToParents));
            }
            return resultCtrl;
        }

        protected InvestigationResult ResolveSID(InvestigationResult result, SecurityIdentifier sid)
        {
            try
            {
                ALInfo.Instance.ResolveSID(sid.Value);
                return result;
            }
            catch (Exception ex)
            {
                // A SID that cannot be resolved stops the chain; on success the same result is
                // returned unchanged.
                return result.FinishedWithError(new InvestigationException(ex, FailType.StopChain | FailType.SendErrorToParents));
            }
        }

        public virtual Validators.IValidator Validator
        {
            // A new validator is created on every access.
            get { return new Validators.DefaultValidator(); }
        }

        public virtual int Priority
        {
            get { return 0; }
        }
    }
}
