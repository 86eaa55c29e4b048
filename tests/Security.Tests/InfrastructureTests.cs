extern alias service;
using System;
using System.IO;
using System.Security.Principal;
using System.Threading;
using service::ALService.Examination;
using service::ALService.Examination.Results;
using service::ALService.Tasks;
using Xunit;

namespace Security.Tests
{
    public class InfrastructureTests
    {
        const string Sid = "S-1-5-21-1000-2000-3000-1102";

        // Start and stop

        [Fact]
        public void ServiceKeepsRunningWhenAPluginFailsToStart()
        {
            using (var service = RunningService.Prepared(dir => Assert.False(new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(
                new System.CodeDom.Compiler.CompilerParameters(new[] { Path.Combine(dir, "ALService.exe") }, Path.Combine(dir, "Plugins", "Failing.dll")),
                "public class FailingPlugin : ALService.Plugins.IServicePlugin { public int Priority { get { return 0; } }" +
                " public void OnServiceStart() { throw new System.Exception(\"cannot start\"); } public void OnServiceStop() { }" +
                " public void OnEventArrived(ALService.EventWatch.DCSpyEventArgs args) { } }").Errors.HasErrors)))
            {
                Thread.Sleep(5000);
                Assert.True(Clients.Create<ALTool.ALService.ISettingsManager>().AddManagedObject(ALTool.ALService.ManagedObjectTypes.DC, "dc1.corp.test"));
                Assert.True(service.Stop());
            }
        }

        // Settings

        [Fact]
        public void ChangeOfAnUnreadableSettingsFileKeepsTheFile()
        {
            using (var service = RunningService.Prepared(dir => File.WriteAllText(Path.Combine(dir, "settings.xml"), "not xml")))
            {
                Assert.False(Clients.Create<ALTool.ALService.ISettingsManager>().AddManagedObject(ALTool.ALService.ManagedObjectTypes.DC, "dc1.corp.test"));
                Assert.Equal("not xml", File.ReadAllText(Path.Combine(service.Dir, "settings.xml")));
            }
        }

        // Examination

        class FailingInvestigator : IInvestigator
        {
            public int Priority { get { return 0; } }

            public InvestigationResult Investigate(SecurityIdentifier sid, string computerName, SecurityIdentifier caller, InvestigationResult result)
            {
                throw new InvalidOperationException("PC1 cannot be reached");
            }
        }

        [Fact]
        public void FailedExaminationIsRecordedOnItsReport()
        {
            var report = new InvestigatorsList { new FailingInvestigator() }.Investigate(new SecurityIdentifier(Sid), "PC1", new SecurityIdentifier(Sid));
            Assert.Equal(TaskStatuses.Warning, report.Status);
            Assert.Equal("PC1 cannot be reached", report.ExceptionMessage);
            Assert.NotNull(report.FinishTime);
        }
    }
}
