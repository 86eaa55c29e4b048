/*
 * Data for one task; when reading it failed, only Name and Exception are set.
 */
using System;

namespace TaskSchedulerInvestigaror.TaskScheduler
{
    class Task
    {
		public Exception Exception { get; set; }
		public DateTime MostRecentRunTime { get; set; }
		public string Name { get; set; }
		public string AccountName { get; set; }
	}
}
