/*
 * Writes a text report of each finished, non-empty, top-level investigation to the log through the
 * examination service, at most once per result id. The filtering, formatting and sending run on a
 * thread-pool thread.
 */
using System;
using System.Diagnostics;
using System.Threading;
using ALTool.ALService;
using ALTool.Clients;
using ALTool.Examination.Reporting;
using System.Collections.Generic;

namespace ALTool.Logs
{
	class TxtLog : ILog
	{
		/// <summary>
		/// Ids already written, guarded by csLock, so repeated FinishTime notifications for one
		/// result produce a single entry.
		/// </summary>
		HashSet<int>         logged     = new HashSet<int>();
		IReportFormatter     formatter  = new TxtFormatter();
		readonly object      csLock     = new object();


		#region ILog Members

		public void LogChange(SessionElemData result, SessionChangeTypes type)
		{
			if(!(result is InvestigationResultData))
				return;

			ThreadPool.QueueUserWorkItem(x =>
			{
				lock (csLock)
				{
					// Log only top-level investigations
					//
					if (!result.IsTopLevel)
						return;

					// Log only finished non-empty investigation
					//
					if (type == SessionChangeTypes.FinishTime && 
						!logged.Contains(result.Id) &&
						(result as InvestigationResultData).InnerResults.Count != 0)
					{
						// The id is recorded before writing, so a result whose write fails is not
						// retried.
						logged.Add(result.Id);
						Write((InvestigationResultData)result);
					}
				} 
			});
		}

		private void Write(InvestigationResultData result)
		{
			// Errors are traced as warnings and not rethrown, since nothing on the pool thread
			// would catch them.
			try
			{
				var report = (string)formatter.GetReport(result);

				using (var client = new ExaminationClient())
				{
					client.WriteToLog(report);
				}
			}
			catch (Exception ex)
			{
				Trace.TraceWarning(ex.ToString());
			}
		}
		#endregion
	}
}
