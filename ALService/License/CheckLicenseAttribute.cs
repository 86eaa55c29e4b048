/*
 * Operation behavior attribute that checks the license before each service operation it marks. On
 * the service side it wraps the dispatch invoker in ParameterInspectingInvoker, handing itself
 * over as the inspector. On the client side it registers as an ordinary parameter inspector.
 * BeforeCall reads the current license state from LicenseManager and stops the call when the
 * license is not valid.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using ALService.Infrastructure;

namespace ALService.License
{
    class CheckLicenseAttribute : Attribute, IOperationBehavior, IParameterInspector
    {
        #region IOperationBehavior Members

        public void AddBindingParameters(OperationDescription operationDescription, System.ServiceModel.Channels.BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyClientBehavior(OperationDescription operationDescription, ClientOperation clientOperation)
        {
            clientOperation.ParameterInspectors.Add(this);
        }

        public void ApplyDispatchBehavior(OperationDescription operationDescription, DispatchOperation dispatchOperation)
        {
            dispatchOperation.Invoker = new ParameterInspectingInvoker(dispatchOperation, this);
        }

        public void Validate(OperationDescription operationDescription)
        {
        }

        #endregion

        #region IParameterInspector
        public void AfterCall(string operationName, object[] outputs, object returnValue, object correlationState)
        {
        }

        public object BeforeCall(string operationName, object[] inputs)
        {
            // Each call takes a fresh snapshot, so a license entered or expired takes effect on
            // the next call.
            LicenseInfo info = LicenseManager.Instance.GetLicenseInfo();
            
            if (!info.IsLicenseOk)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.License, "License check failed. License is eval - {0}", info.IsEval);
                // The fault detail is the whole LicenseInfo, so the caller learns whether the
                // license is an evaluation one and how many days are left.
                throw new FaultException<LicenseInfo>(info);
            }
            // No correlation state is needed because AfterCall does nothing.
            return null;
        }
        #endregion
    }
}
