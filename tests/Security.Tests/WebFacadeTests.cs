using System.Runtime.Serialization;
using System.ServiceModel;
using ALTool.ALService;
using Xunit;

namespace Security.Tests
{
    /// <summary>The web console's side of the web facade: the operations these tests call.</summary>
    [ServiceContract(Name = "IALWebInfo")]
    public interface IALWebInfoClient
    {
        [OperationContract]
        int LockedCount();

        [OperationContract]
        int NotLockedCount();

        [OperationContract]
        LicenseInfo GetLicenseInfo();

        [OperationContract]
        ALObjTransferModel TakeALObjects(int from, int count, bool locked, bool notlocked, string criteria, SortingColumn column, SortingType type);
    }

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/ALService.Contracts")]
    public enum SortingColumn { [EnumMember] None, [EnumMember] Account }

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/ALService.Contracts")]
    public enum SortingType { [EnumMember] Asc, [EnumMember] Desc }

    [ServiceContract(Name = "IWebSetup")]
    public interface IWebSetupClient
    {
        [OperationContract]
        void Ping();
    }

    [Collection("service")]
    public class WebFacadeTests
    {
        public WebFacadeTests(RunningService service) { }

        [Fact]
        public void WebConsoleReadsCountsAndLicenceAndIsCheckedForItsRole()
        {
            Clients.CreateWeb<IWebSetupClient>("WebSetup").Ping();

            var web = Clients.CreateWeb<IALWebInfoClient>("ALWebInfo");
            // The three accounts of the test's alinfo.xml, less the one another test may remove.
            Assert.InRange(web.LockedCount() + web.NotLockedCount(), 2, 3);
            Assert.True(web.GetLicenseInfo().IsEval);

            // [CheckRole] needs the caller's Windows identity, which a call without Windows
            // security does not carry: the role check refuses it.
            Assert.ThrowsAny<CommunicationException>(() => web.TakeALObjects(0, 10, true, true, "", SortingColumn.Account, SortingType.Asc));
        }
    }
}
