/*
 * Wraps a SchedulerClient through DefaultServiceClient: CreateClient supplies a new
 * SchedulerClient, and AddTask passes its arguments to the service inside ServiceAction.
 */
using System.ServiceModel;
using ALTool.ALService;

namespace ALTool.Clients
{
    class SchedulerServiceClient:DefaultServiceClient<SchedulerClient, IScheduler>
    {
        public SchedulerServiceClient() : base(null)
        {
        }

        public void AddTask(TaskTypes taskType, string sid, string additionalParameter)
        {
            ServiceAction(client => client.AddTask(taskType, sid, additionalParameter), false, true);
        }

        protected override SchedulerClient CreateClient()
        {
            return new SchedulerClient();
        }
    }
}
