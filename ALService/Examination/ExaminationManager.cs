using ALService.Entities.MonitoredServers;
using ALService.Examination;
using ALService.Examination.Results;
using ALService.Infrastructure;
using ALService.Plugins;
using ALService.Tasks;
using System.Security.Principal;

namespace ALService.Examination
{
    public class ExaminationManager
    {
        internal static ExaminationManager Instance { get; private set; }

        static ExaminationManager()
        {
            Instance = new ExaminationManager();
        }

        private InvestigatorsList investigators = new InvestigatorsList();

        private ExaminationManager()
        {

        }

        private void LoadPlugins()
        {
            investigators.AddRange(PluginLoader.Instance.Investigators);
        }
        public void Examine(SecurityIdentifier sid, string computerName, SecurityIdentifier callerSid, SessionElem report)
        {
            var result = report as InvestigationResult;
            lock (investigators)
            {
                if (investigators.Count == 0)
                {
                    LoadPlugins();
                }
            }
            investigators.Investigate(sid, computerName, callerSid, result);
            result.FinishedSuccessfull();
        }
    }
}
