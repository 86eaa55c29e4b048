/*
 * Holds one enumerated service: the handle opened for config queries, its two names and, if
 * opening failed, a flag plus the error to rethrow later.
 */
using System;

namespace ServicesInvestigator
{
	internal class Service
	{
		public IntPtr Handle { get; set; }
		public string DisplayName { get; set; }
		public string ServiceName { get; set; }

		public bool FailedToOpen { get; set; }

		public Exception Exception { get; set; }

		public Service(IntPtr handle, string displayName, string serviceName)
		{
			Handle = handle;
			DisplayName = displayName;
			ServiceName = serviceName;
		}
	}
}
