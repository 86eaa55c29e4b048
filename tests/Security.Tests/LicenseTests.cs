using System.ServiceModel;
using ALTool.ALService;
using Xunit;

namespace Security.Tests
{
    [Collection("service")]
    public class LicenseTests
    {
        public LicenseTests(RunningService service) { }

        [Fact]
        public void TrialIsReportedAndNoCodeIsAccepted()
        {
            var client = Clients.Create<ILicenseManager>();
            LicenseInfo info = client.GetLicenseInfo();
            Assert.True(info.IsLicenseOk);
            Assert.True(info.IsEval);
            Assert.Equal(20, info.TotalTrialDays);
            Assert.InRange(info.DaysLeft, 19, 20);

            Assert.False(client.EnterLicense("Someone", "10", "ABCD-EFGH-IJKL"));
            Assert.True(client.GetLicenseInfo().IsEval);
        }
    }
}

namespace Security.Tests
{
    using System;
    using System.IO;
    using System.ServiceModel;
    using ALTool.ALService;
    using Xunit;

    public class ExpiredTrialTests
    {
        [Fact]
        public void CheckLicenseOperationsFaultOnceTheTrialIsOver()
        {
            using (RunningService.Prepared(dir =>
            {
                string key = Path.Combine(dir, "registry", "LocalMachine", "software", "account lockout examiner");
                Directory.CreateDirectory(key);
                File.WriteAllText(Path.Combine(key, "values.xml"), "<values><value name=\"TrialStart\" type=\"string\">" +
                    DateTime.UtcNow.AddDays(-21).ToString("o") + "</value></values>");
            }))
            {
                var info = Clients.Create<ILicenseManager>().GetLicenseInfo();
                Assert.False(info.IsLicenseOk);
                Assert.Equal(0, info.DaysLeft);

                // The operation is refused with the licence details.
                var fault = Assert.Throws<FaultException<LicenseInfo>>(() => Clients.Create<ISettingsManager>().GetManagedObjects());
                Assert.True(fault.Detail.IsEval);
            }
        }
    }
}
