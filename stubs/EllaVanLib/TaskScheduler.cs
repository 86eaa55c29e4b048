// Stand-in for the maker's Task Scheduler 1.0 wrapper (EllaVanLib.TaskScheduler), which cannot be had.
// A computer's Task Scheduler is a host this machine lacks: here each computer answers only the tasks
// put into it through ScheduledTasks.Add (kept in memory, computer names compared without the leading
// "\\" and ignoring case), and none otherwise.
using System;
using System.Collections.Generic;
using System.Linq;

namespace EllaVanLib.TaskScheduler
{
    public class ScheduledTasks
    {
        private static readonly Dictionary<string, List<Task>> computers = new Dictionary<string, List<Task>>(StringComparer.OrdinalIgnoreCase);

        private readonly Task[] tasks;

        public ScheduledTasks(string computer)
        {
            lock (computers)
            {
                List<Task> list;
                tasks = computers.TryGetValue(computer.TrimStart('\\'), out list) ? list.ToArray() : new Task[0];
            }
        }

        /// <summary>Puts a task into the stand-in scheduler of the computer.</summary>
        public static void Add(string computer, Task task)
        {
            lock (computers)
            {
                List<Task> list;
                if (!computers.TryGetValue(computer.TrimStart('\\'), out list))
                {
                    computers[computer.TrimStart('\\')] = list = new List<Task>();
                }
                list.Add(task);
            }
        }

        public string[] GetTaskNames()
        {
            return tasks.Select(x => x.Name).ToArray();
        }

        /// <summary>Returns null when the computer has no task of that name.</summary>
        public Task OpenTask(string name)
        {
            return tasks.FirstOrDefault(x => x.Name == name);
        }
    }

    public class Task
    {
        public Task(string name, string accountName, DateTime mostRecentRunTime)
        {
            Name = name;
            AccountName = accountName;
            MostRecentRunTime = mostRecentRunTime;
        }

        public string Name { get; private set; }
        public string AccountName { get; private set; }
        public DateTime MostRecentRunTime { get; private set; }
    }
}
