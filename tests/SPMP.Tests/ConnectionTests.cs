using SPMPAdapter;
using Xunit;

namespace SPMP.Tests
{
    public class ConnectionTests
    {
        private const string Team = "http://sp2013.contoso.local/sites/team";
        private const string Legacy = "http://sp2013.contoso.local/sites/legacy";
        private const string Admin = "CONTOSO\\spadmin";
        private const string Password = "P@ssw0rd";

        [Fact]
        public void testSiteCollectionConnectionTellsTheCompatibilityLevelOrTheError()
        {
            using (new Work())
            {
                Assert.Equal("15", Adapter.testSiteCollectionConnection(Team, Admin, Password));
                Assert.Equal("14", Adapter.testSiteCollectionConnection(Legacy, Admin, Password));
                Assert.Contains("(401) Unauthorized", Adapter.testSiteCollectionConnection(Team, Admin, "wrong"));
                Assert.Contains("(404) Not Found", Adapter.testSiteCollectionConnection("http://sp2013.contoso.local/sites/none", Admin, Password));
            }
        }
    }
}
