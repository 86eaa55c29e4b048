extern alias service;
using service::ALService;
using Xunit;

namespace Security.Tests
{
    public class NotificationTests
    {
        [Fact]
        public void DetailsLinkKeepsTheWebConsolesScheme()
        {
            const string sid = "S-1-5-21-1000-2000-3000-1107";
            Assert.Equal("https://web.corp.test/ALWeb/user.aspx/" + sid + "/Operations",
                new NotificationsSettings { WebAddress = "https://web.corp.test/ALWeb/default.aspx" }.GenerateDetailsLink(sid));
        }
    }
}
