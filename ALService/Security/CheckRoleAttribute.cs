/*
 * Applies a Windows role check to WCF service operations. As an operation behavior it installs a
 * ParameterInspectingInvoker on the dispatch side, handing it this attribute. As a parameter
 * inspector, BeforeCall asks ALRoleProvider whether the caller's Windows identity is in RoleName
 * and, if not, logs and throws a WebAuthorizationError fault carrying the caller's SID.
 */
using System;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.ServiceModel;
using ALService.Contracts;
using System.Security.Principal;
using ALService.Infrastructure;

namespace ALService.Security
{
	/// <summary>
	/// WCF operation behavior that checks the caller's role before every call on the dispatch
	/// side. Calls in the default HelpDeskOperators role are allowed.
	/// </summary>
	class CheckRoleAttribute : Attribute, IOperationBehavior, IParameterInspector
	{
		public CheckRoleAttribute()
		{
			RoleName = "HelpDeskOperators";
		}

		public string RoleName
		{
			get;
			set;
		}

		#region IOperationBehavior Members

		public void AddBindingParameters(OperationDescription operationDescription, BindingParameterCollection bindingParameters)
		{
		}

		public void ApplyClientBehavior(OperationDescription operationDescription, ClientOperation clientOperation)
		{
		}

		public void ApplyDispatchBehavior(OperationDescription operationDescription, DispatchOperation dispatchOperation)
		{
			// Only the service side is changed. The client and binding hooks are empty.
			dispatchOperation.Invoker = new ParameterInspectingInvoker(dispatchOperation, this);
		}

		public void Validate(OperationDescription operationDescription)
		{	
		}
		#endregion
		#region IParameterInspector Members

		public void AfterCall(string operationName, object[] outputs, object returnValue, object correlationState)
		{
		}

		public object BeforeCall(string operationName, object[] inputs)
		{
			var user = ServiceSecurityContext.Current.WindowsIdentity.Name;
			var sid = ServiceSecurityContext.Current.WindowsIdentity.User;
			// A new provider is created for every call.
			var roleProvider = new ALRoleProvider();
			if (!roleProvider.IsUserInRole(user, RoleName))
			{
				TraceLog.Instance.TraceInformation(TraceSubsystem.Extended, "Access denied for {0}", user);
				// ThrowException throws, so null is returned only for callers that pass the check.
				ThrowException(sid);
			}
			
			return null;
		}
		#endregion
		/// <summary>
		/// Virtual so that a subclass can raise a different fault for the denied SID.
		/// </summary>
		protected virtual void ThrowException(SecurityIdentifier sid)
		{
			throw new FaultException<WebAuthorizationError>(new WebAuthorizationError(sid.Value));
		}
	}
}
