/*
 * Finds the Win32 services on a computer whose start account matches a given SID. Inside a child
 * action that connects to the computer, it enumerates services with ServiceHelper, reads each
 * configuration, and reports a match under the service's display name. The helper is disposed
 * after the loop, which closes every handle it opened. A service whose configuration cannot be
 * read gets its own child finished with an error, so the loop goes on.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using ALService.Examination;
using ALService.Examination.Results;
using ALService.Infrastructure;

namespace ServicesInvestigator
{
	public class ServicesInvestigator : DefaultInvestigator<InvestigationResult>
	{
		protected override string TaskDescription => Strings.TaskDescription;

		public override InvestigationResult ControlledInvestigate(
			InvestigationResult result,
			SecurityIdentifier sid,
			string computerName,
			SecurityIdentifier caller)
		{
			return ResolveSID(result, sid).DoChildAction(
				res =>
				{
					using (var helper = new ServiceHelper())
					{
						IEnumerable<Service> services = helper.GetServices(computerName);

						foreach (Service service in services)
						{
							try
							{
								ServiceHelper.QUERY_SERVICE_CONFIG config = helper.GetConfig(service);
								// The comparison ignores case, so "LocalSystem" written in any
								// case is excluded before the name-to-SID match runs.
								bool found = string.Compare(
												 config.lpServiceStartName,
												 "LocalSystem",
												 true) != 0
											 && InvestigationResult.CompareNameWithSid(
												 config.lpServiceStartName,
												 sid);

								if (found)
								{
									res.Parent.DoChildAction(config.lpDisplayName, FailType.SecurityDescriptorCheck, true, true);
								}
							}
							catch (Exception ex)
							{
								res.Parent.DoChildAction(
									x => { x.FinishedWithError(new InvestigationException(ex, FailType.ServiceConfiguration)); },
									service.ServiceName,
									"",
									FailType.SecurityDescriptorCheck,
									true,
									false);
							}
						}
					}
				},
				string.Format(Strings.Connect, computerName),
				"",
				FailType.SecurityDescriptorCheck,
				false,
				false)
				.FinishedSuccessfull();
		}
	}
}
