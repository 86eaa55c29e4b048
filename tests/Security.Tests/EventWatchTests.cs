extern alias service;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Principal;
using service::ALService;
using service::ALService.Entities.ALInfos;
using service::ALService.Entities.MonitoredServers;
using service::ALService.EventWatch;
using service::ALService.Infrastructure;
using Xunit;

namespace Security.Tests
{
    public class EventWatchTests
    {
        // The account list.

        [Fact]
        public void OperationChangeReachesOperationSubscribers()
        {
            using (var account = new ALObj(new SecurityIdentifier("S-1-5-32-544")))
            {
                var operations = new List<string>();
                account.OnOperationChanged += (s, e) => operations.Add(e.NewState.CurrentOperation);
                account.CurrentOperation = "Unlocking";
                Assert.Equal(new[] { "Unlocking" }, operations);
            }
        }

        [Fact]
        public void AccountsWithoutLockoutTimeSortFirst()
        {
            var t = new DateTime(2026, 12, 1, 10, 0, 0, DateTimeKind.Utc);
            var list = new List<ALObjData>
            {
                new ALObjData { Sid = "late", LockoutTime = t.AddHours(1) },
                new ALObjData { Sid = "none" },
                new ALObjData { Sid = "early", LockoutTime = t },
            };
            list.Sort(new ALObjComparer(service::ALService.Contracts.SortingColumn.LockoutTime, service::ALService.Contracts.SortingType.Asc));
            Assert.Equal(new[] { "none", "early", "late" }, list.Select(x => x.Sid));
        }

        // Monitored domain controllers.

        [Fact]
        public void ServersDifferingInCaseAreOneServer()
        {
            var servers = new[]
            {
                new MonitoredServer(false) { Name = "DC1", Domain = "corp.test" },
                new MonitoredServer(false) { Name = "dc1", Domain = "CORP.test" },
            };
            Assert.Single(servers.Distinct(new MonitoredServersComparer()));
        }

        // Lockout monitoring.

        [Fact]
        public void OneRecordReadTwiceIsOneEvent()
        {
            // The same record of dc1, as the invalid-logon store keeps it, read at two times.
            Func<string, DCSpyEventArgs> read = generated => (DCSpyEventArgs)new DataContractSerializer(typeof(DCSpyEventArgs)).ReadObject(
                new MemoryStream(System.Text.Encoding.UTF8.GetBytes("<DCSpyEventArgs xmlns=\"http://schemas.datacontract.org/2004/07/ALService.EventWatch\">" +
                    "<dtTimeGenerated>" + generated + "</dtTimeGenerated><nRecordNumber>7</nRecordNumber><strDCName>dc1.corp.test</strDCName></DCSpyEventArgs>")));
            var events = new HashSet<DCSpyEventArgs>(new DCSpyEventArgsComparer()) { read("2026-12-01T10:00:00Z"), read("2026-12-01T10:00:01Z") };
            Assert.Single(events);
        }

        [Fact]
        public void ServerWithoutStoredEventsHasNoMinimumRecord()
        {
            Assert.Equal(0u, ILManager.Instance.MinRecordNumber("dc-without-events.corp.test"));
        }

        [Fact]
        public void ReadPositionsSaveOverALongerSideFile()
        {
            var file = Path.Combine(ProgramInfo.ServiceDirectoryPath, "readEvents.xml");
            // Left by an earlier save that failed after writing.
            File.WriteAllText(file + ".new", new string('x', 100000));
            try
            {
                ReadEventsManager.Instance.AddProcessedEvent("DC1", 42, DateTime.UtcNow);
                ReadEventsManager.Instance.Stop();
                using (var fs = File.OpenRead(file))
                {
                    var records = (Dictionary<string, EventLogRecord>)new DataContractSerializer(typeof(Dictionary<string, EventLogRecord>)).ReadObject(fs);
                    Assert.Equal(42u, records["dc1"].RecordNumber);
                }
            }
            finally
            {
                File.Delete(file);
                File.Delete(file + ".new");
            }
        }

        [Fact]
        public void EventWorkerStopsWhenCancelled()
        {
            var processed = false;
            var worker = new EventProcesser(e => processed = true);
            worker.RunWorkerAsync();
            worker.EnqueueEvent(null);
            Assert.True(ServiceTests.WaitFor(() => processed));
            worker.CancelAsync();
            Assert.True(ServiceTests.WaitFor(() => !worker.IsBusy));
        }
    }
}
