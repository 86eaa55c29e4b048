/*
 * In-process scheduler interface: queue a task and get its id, then query its status or session
 * element by that id.
 */
using ALService.Infrastructure;
using ALService.Tasks;

namespace ALService
{
    interface IInternalSheduler
    {
        int AddTaskAndGetID(TaskTypes tt, string ALObjSID, string additionalParameter = "", string callerSid = "");
        TaskStatuses GetTaskStatus(int id);
        SessionElem GetSessionElem(int taskId);
    }
}
