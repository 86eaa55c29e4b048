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
