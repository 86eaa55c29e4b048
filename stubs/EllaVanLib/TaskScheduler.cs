// Stand-in for the maker's Task Scheduler 1.0 wrapper (EllaVanLib.TaskScheduler), which cannot be had.
// A computer's Task Scheduler is a host this machine lacks: connecting to any computer fails as it
// does for an unreachable one, with the COMException the 1.0 wrapper gives then (0x80070035, the
// network path was not found).
using System;
using System.Runtime.InteropServices;

namespace EllaVanLib.TaskScheduler
{
    public class ScheduledTasks
    {
        public ScheduledTasks(string computer)
        {
            throw new COMException("The network path was not found.", unchecked((int)0x80070035));
        }

        public string[] GetTaskNames()
        {
            throw new NotSupportedException();
        }

        public Task OpenTask(string name)
        {
            throw new NotSupportedException();
        }
    }

    public class Task
    {
        public string Name { get; private set; }
        public string AccountName { get; private set; }
        public DateTime MostRecentRunTime { get; private set; }
    }
}
