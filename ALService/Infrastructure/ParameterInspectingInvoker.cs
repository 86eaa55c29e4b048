using System;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Dispatcher;

namespace ALService.Infrastructure
{
    /// <summary>
    /// Runs a parameter inspector around the operation's own invoker, so that the inspector acts
    /// on hosts that do not call DispatchOperation.ParameterInspectors themselves.
    /// </summary>
    class ParameterInspectingInvoker : IOperationInvoker
    {
        private readonly IOperationInvoker inner;
        private readonly IParameterInspector inspector;
        private readonly string operationName;

        public ParameterInspectingInvoker(DispatchOperation operation, IParameterInspector inspector)
        {
            inner = operation.Invoker;
            operationName = operation.Name;
            this.inspector = inspector;
        }

        public object[] AllocateInputs()
        {
            return inner.AllocateInputs();
        }

        public object Invoke(object instance, object[] inputs, out object[] outputs)
        {
            object state;
            try
            {
                state = inspector.BeforeCall(operationName, inputs);
            }
            catch (Exception e) when (Type.GetType("Mono.Runtime") != null)
            {
                // Mono makes a fault only of what its own invoker throws, wrapped by reflection.
                throw new TargetInvocationException(e);
            }
            object result = inner.Invoke(instance, inputs, out outputs);
            inspector.AfterCall(operationName, outputs, result, state);
            return result;
        }

        public IAsyncResult InvokeBegin(object instance, object[] inputs, AsyncCallback callback, object state)
        {
            inspector.BeforeCall(operationName, inputs);
            return inner.InvokeBegin(instance, inputs, callback, state);
        }

        public object InvokeEnd(object instance, out object[] outputs, IAsyncResult result)
        {
            return inner.InvokeEnd(instance, out outputs, result);
        }

        public bool IsSynchronous
        {
            get { return inner.IsSynchronous; }
        }
    }
}
