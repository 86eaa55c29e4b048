using System;

namespace ALService.Examination.Results
{
    public class InvestigationException: Exception
    {
        public FailType FailType { get; set; }
        public InvestigationException(string message, Exception ex, FailType failType): base(message, ex)
        {
            FailType = failType;
        }
        public InvestigationException(Exception ex, FailType failType): this("", ex, failType)
        {
        }
        public InvestigationException(FailType failType)
        {
            FailType = failType;
        }
        public InvestigationException(InvestigationException ex, FailType failType): this(ex.Message, ex.InnerException, failType)
        {
        }

        public bool SendToParents { get { return (FailType & FailType.SendErrorToParents) == FailType.SendErrorToParents; } }
        public bool StopParentChain { get { return (FailType & FailType.StopParentChain) == FailType.StopParentChain; } }
        public bool IsStopError { get { return (FailType & FailType.StopChain) == FailType.StopChain; } }
        public bool IsNotCritical { get { return (FailType & FailType.Continue) == FailType.Continue; } }
        public bool IsOk { get { return (FailType & FailType.Ok) == FailType.Ok; } }
        public bool IsWarning { get { return (FailType & FailType.Warning) == FailType.Warning; } }
    }
}
