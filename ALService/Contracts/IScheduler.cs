/*
 * Scheduler contract whose AddTask is one-way, so callers get no result or fault back.
 */
using System.ServiceModel;
using ALService.Infrastructure;

namespace ALService.Contracts
{
    [ServiceContract]
    internal interface IScheduler
    {
        [OperationContract(IsOneWay = true)]
        void AddTask(TaskTypes tt, string ALObjSID, string additionalParameter = "");
    }
}
