using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using ALTool.ALService;
using Xunit;

namespace Security.Tests
{
    public class ExaminationTests
    {
        const string Sid = "S-1-5-21-1000-2000-3000-1102";

        [Fact]
        public void ExaminationRunsEveryLoadedPlugin()
        {
            // The loader searches Plugins/ with its subfolders and skips ALObjFilter.dll by name.
            using (var service = RunningService.Prepared(dir =>
            {
                string plugins = Path.Combine(dir, "Plugins");
                Directory.CreateDirectory(Path.Combine(plugins, "more"));
                File.Move(Path.Combine(plugins, "LogonInvestigator.dll"), Path.Combine(plugins, "more", "LogonInvestigator.dll"));
                File.WriteAllText(Path.Combine(plugins, "ALObjFilter.dll"), "not an assembly");
                // A plug-in whose only investigator can't be made is skipped.
                var compiled = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(
                    new System.CodeDom.Compiler.CompilerParameters { OutputAssembly = Path.Combine(plugins, "Abstract.dll") },
                    "public interface IInvestigator { } public abstract class Investigator : IInvestigator { }");
                Assert.False(compiled.Errors.HasErrors);
            }))
            {
                Clients.Create<IScheduler>().AddTask(TaskTypes.Investigate, Sid, "PC1");
                ServiceTests.WaitFor(() => Clients.Create<ITasksAuditLog>(new object()).HasDetails(Sid));
                Thread.Sleep(3000);

                // The session tree as the console reads it, one node a plug-in.
                var nodes = new List<SessionElemData>();
                Action<SessionElemData> collect = null;
                collect = e =>
                {
                    nodes.Add(e);
                    foreach (var child in (e as InvestigationResultData)?.InnerResults ?? new List<InvestigationResultData>())
                        collect(child);
                };
                Clients.Create<ITasksAuditLog>(new object()).GetSessionElements(Sid).ForEach(collect);
                var texts = nodes.Select(e => e.Text).ToList();
                Assert.Contains("Examination started.", texts);
                Assert.Contains("Querying services", texts);                        // 006
                Assert.Contains("Get a list of scheduled tasks", texts);           // 008
                Assert.Contains("Searching mapped drives", texts);                 // 003
                Assert.Contains("Cannot read the HKEY_USERS registry of PC1", texts);
                Assert.Contains("Shows user sessions (By the most recent)", texts); // 005
                Assert.Contains("Examination stopped.", texts);
                // PC1's Task Scheduler can't be reached, so 008's connect step ends in an error.
                Assert.Equal(TaskStatuses.Error, nodes.Single(e => e.Text == "Connecting to PC1").Status);

                // Refresh sends a subscribed console every session element again.
                var callback = new ServiceTests.SessionCallback();
                var log = Clients.Create<ITasksAuditLog>(callback);
                log.SubscribeOnTasks();
                log.Refresh();
                Assert.True(ServiceTests.WaitFor(() => { lock (callback.Elements) return callback.Elements.Any(e => e.SID == Sid); }));
                Assert.True(service.Stop());
                Assert.DoesNotContain("ALObjFilter.dll", File.ReadAllText(Path.Combine(service.Dir, "ALService.log")));
            }
        }
    }
}
