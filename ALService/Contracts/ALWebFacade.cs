/*
 * Exposes a per-call WCF service whose operations forward web requests to shared singletons:
 * ALInfo for tracked objects, Scheduler for tasks, SessionManager for session records, and
 * LicenseManager and SettingsManager. Task requests are stamped with the caller's Windows SID,
 * taken from the current operation context. Session records are converted to transfer types such
 * as InvestigationResultData or UserActivity before they are returned.
 */
namespace ALService.Contracts
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.ServiceModel;
    using System.Security.Principal;
    using global::ALService.Contracts.SessionExtensions;
    using global::ALService.Entities.ALInfos;
    using global::ALService.Examination.Results;
    using global::ALService.Infrastructure;
    using global::ALService.License;
    using global::ALService.Tasks;

    /// <summary>
    /// Every call gets a fresh instance and calls may overlap, so lasting state belongs in the
    /// singletons, not in fields here.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class ALWebFacade : IALWebInfo, IWebSetup
    {
        /// <summary>
        /// Number of session elements put into each ReportPart by CreateReport.
        /// </summary>
        private const int reportSize = 10;

        #region IALWebInfo Members

        public void CheckOnHelpDeskOperator()
        {
        }

        public void AddALObjByLDAPPath(string ldpath)
        {
            ALInfo.Instance.AddALObjByLDAPPath(ldpath);
        }

        public void AddAlObjByName(string name)
        {
            ALInfo.Instance.AddALObjByName(name);
        }

        public void RemoveALObj(string sidALObj)
        {
            ALInfo.Instance.RemoveALObj(sidALObj);
        }

        public ALObjTransferModel TakeALObjects(int from, int count, bool locked, bool notlocked, string criteria, SortingColumn column, SortingType type)
        {
            // Ordering reaches ALInfo as a comparer built from the column and direction; paging,
            // lock filters and criteria pass through unchanged.
            var comparer = new ALObjComparer(column, type);

            return ALInfo.Instance.TakeALObjects(from, count, locked, notlocked, criteria, comparer);
        }

        public ALObjTransferModel FindALObjects(string name, int from, int count)
        {
            return ALInfo.Instance.FindALObjects(name, from, count);
        }

        /// <summary>
        /// Any failure while reading the caller's Windows SID, such as a missing context or a
        /// non-Windows identity, is logged as a network warning and gives an empty string.
        /// </summary>
        private string CallerSid
        {
            get
            {
                try
                {
                    return OperationContext.Current.ServiceSecurityContext.WindowsIdentity.User.Value;
                }
                catch (Exception e)
                {
                    TraceLog.Instance.TraceWarning(TraceSubsystem.Network, e);
                }
                return "";
            }
        }

        public void AddTask(TaskTypes tt, string ALObjSID, string additionalParameter = "")
        {
            Scheduler.TheInstance.AddTask(tt, ALObjSID, additionalParameter, this.CallerSid);
        }

        public int AddTaskAndGetID(TaskTypes tt, string ALObjSID, string additionalParameter = "")
        {
            // Failures are logged as a core warning and reach the client as task id 0 instead of a
            // fault.
            try
            {
                return Scheduler.TheInstance.AddTaskAndGetID(tt, ALObjSID, additionalParameter, this.CallerSid);
            }
            catch (Exception e)
            {
                TraceLog.Instance.TraceWarning(TraceSubsystem.Core, "WebFacade - Failed do execute AddTaskAndGetID, {0}", e.Message);
                return 0;
            }
        }

        public InvestigationResultData GetInvestigationResult(string targetSid)
        {
            // Keeps Investigate elements that are InvestigationResultData; this lazy query is
            // enumerated twice below.
            var investigations = SessionManager.Instance.GetSessionElements(targetSid).Where(x => x.Type == TaskTypes.Investigate && x is InvestigationResultData);
            // A target with no investigation entries has no Max, and the call returns null.
            var id = investigations.Max(x => (int?)x.Id);

            // Picks the element with the highest Id, so ids 3, 7 and 5 give the one with id 7.
            return investigations
                .FirstOrDefault(x => x.Id == id) as InvestigationResultData;
        }

        public InvestigationResultData GetInvestigationResultById(string targetSid, int id)
        {
            return SessionManager.Instance.GetSessionElements(targetSid)
                .FirstOrDefault(x => x.Id == id) as InvestigationResultData;
        }

        private IEnumerable<ReportPart> CreateReport(SessionElemData[] elems)
        {
            // Produces Length / 10 + 1 parts: 25 elements give 10, 10 and 5, with the third marked
            // last; 20 elements give two full parts and an empty third part flagged last.
            for (var i = 0; i <= elems.Length / reportSize; i++)
            {
                var size = Math.Min(reportSize, elems.Length - (i * reportSize));
                var isLast = i == elems.Length / reportSize;
                yield return new ReportPart(elems.Skip(i * reportSize).Take(size).Select(x => new UserActivity(x)), isLast);
            }
        }

        public ALObjData GetALObj(string targetSid)
        {
            // SecurityIdentifier throws for text that is not a valid SID.
            var alObj = ALInfo.Instance.GetALObj(new SecurityIdentifier(targetSid));
            return alObj.GetAsData();
        }

        public SessionElemData GetSessionElem(int id)
        {
            var elem = SessionManager.Instance.GetElem(id);

            // Investigation results are tested first so they come back as InvestigationResultData;
            // other elements are cast to SessionElemData, and an unknown id gives null.
            if (elem is InvestigationResult)
                return (InvestigationResultData)(elem as InvestigationResult);

            if (elem != null)
                return (SessionElemData)elem;

            return null;
        }

        public IEnumerable<UserActivity> GetReport(string targetSid)
        {
            // Unlike CreateReport, this returns all of the target's elements in one sequence.
            return SessionManager.Instance.GetSessionElements(targetSid).Select(x => new UserActivity(x));
        }

        public IEnumerable<UserActivity> GetReportByTime(DateTime from, DateTime to)
        {
            return SessionManager.Instance.GetSessionElements(from, to).Select(x => new UserActivity(x));
        }

        public LicenseInfo GetLicenseInfo()
        {
            return LicenseManager.Instance.GetLicenseInfo();
        }

        public void Subscribe()
        {
            ALInfo.Instance.SubscribeOnALInfo();
        }

        public TaskStatuses GetTaskStatus(int taskId)
        {
            return Scheduler.TheInstance.GetTaskStatus(taskId);
        }

        public int GetSessionIdByTaskId(int taskId)
        {
            return Scheduler.TheInstance.GetSessionElemId(taskId);
        }

        public string ResolveSID(string sid)
        {
            return ALInfo.Instance.ResolveSID(sid);
        }

        public int LockedCount()
        {
            return ALInfo.Instance.LockedCount();
        }

        public int NotLockedCount()
        {
            return ALInfo.Instance.UnlockedCount();
        }

        #endregion



        #region IWebSetup Members

        /// <summary>
        /// Update web addess to which notification emails are sent when web role started.
        /// </summary>
        public void SetWebAddress(string url)
        {
            NotificationsSettings settings = SettingsManager.Instance.GetNotificationsSettings();
            // An existing web address is kept and only an empty one is filled, but every url joins
            // the history before the settings are saved.
            if (string.IsNullOrEmpty(settings.WebAddress))
            {
                settings.WebAddress = url;
            }
            settings.AddAddressToWebHistory(url);
            SettingsManager.Instance.SetNotificationsSettings(settings);
        }

        #endregion

        #region OTHER BLABLABLA

        /// <summary>
        /// Returning normally tells the client the service answered.
        /// </summary>
        public void Ping()
        {
        }

        #endregion

    }
}
