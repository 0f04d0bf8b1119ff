/*
 * Checks the Adapter's connection and id lookups against two on-premises site collections, one at
 * compatibility level 15 and one at level 14, and against one online site collection. Each test
 * opens a Work scope around its calls; the web activity test also reaches the stored world through
 * it. Failures come back in-band rather than as exceptions: some calls return error text that
 * carries the HTTP status, and others return null.
 */
using SPMPAdapter;
using Xunit;

namespace SPMP.Tests
{
    public class ConnectionTests
    {
        private const string Team = "http://sp2013.contoso.local/sites/team";
        private const string Legacy = "http://sp2013.contoso.local/sites/legacy";
        /// <summary>
        /// MarketingId is the id both online calls below are expected to report for the marketing
        /// site collection.
        /// </summary>
        private const string Marketing = "https://contoso.sharepoint.com/sites/marketing", MarketingId = "970ec46b-44b5-5314-a6fb-a25d1c90e03a";
        private const string Admin = "CONTOSO\\spadmin", OnlineAdmin = "admin@contoso.onmicrosoft.com";
        private const string Password = "P@ssw0rd";

        [Fact]
        public void testSiteCollectionConnectionTellsTheCompatibilityLevelOrTheError()
        {
            using (new Work())
            {
                // On success the call returns the compatibility level as a string, and on failure
                // the error message text, so the failure cases check only for the status
                // substring.
                Assert.Equal("15", Adapter.testSiteCollectionConnection(Team, Admin, Password));
                Assert.Equal("14", Adapter.testSiteCollectionConnection(Legacy, Admin, Password));
                Assert.Contains("(401) Unauthorized", Adapter.testSiteCollectionConnection(Team, Admin, "wrong"));
                Assert.Contains("(404) Not Found", Adapter.testSiteCollectionConnection("http://sp2013.contoso.local/sites/none", Admin, Password));
            }
        }

        [Fact]
        public void getSiteCollectionIdGivesTheIdOrNothing()
        {
            using (new Work())
            {
                Assert.Equal("15c41f75-b791-5485-8ff5-d80fa817c596", Adapter.getSiteCollectionId(Team, Admin, Password));
                // A wrong password gives null here, not error text as the connection test gives.
                Assert.Null(Adapter.getSiteCollectionId(Team, Admin, "wrong"));
            }
        }

        [Fact]
        public void getO365SiteCollectionIdGivesTheIdOrNothingAndAddSiteCollectionOnlineTheIdOrTheError()
        {
            using (new Work())
            {
                Assert.Equal(MarketingId, Adapter.getO365SiteCollectionId(Marketing, OnlineAdmin, Password));
                Assert.Null(Adapter.getO365SiteCollectionId(Marketing, OnlineAdmin, "wrong"));
                // On success the id comes after the fixed "success:site_collection_id: " prefix;
                // an unknown site gives error text instead.
                Assert.Equal("success:site_collection_id: " + MarketingId, Adapter.addSiteCollectionOnline(Marketing, OnlineAdmin, Password));
                Assert.Contains("(404) Not Found", Adapter.addSiteCollectionOnline("https://contoso.sharepoint.com/sites/none", OnlineAdmin, Password));
            }
        }

        [Fact]
        public void isSiteUrlIsTrueForASubsiteAndFalseForASiteCollectionOnBothLevels()
        {
            using (new Work())
            {
                // The last argument is the level string the connection test returns. A site
                // collection's own URL gives false and a web one level below it gives true, at
                // both levels.
                Assert.False(Adapter.isSiteUrl(Team, Admin, Password, "15"));
                Assert.True(Adapter.isSiteUrl(Team + "/projects", Admin, Password, "15"));
                Assert.False(Adapter.isSiteUrl(Legacy, Admin, Password, "14"));
                Assert.True(Adapter.isSiteUrl(Team + "/archive", Admin, Password, "14"));
            }
        }

        [Fact]
        public void SharePointSiteActivitiesCountsWebsCreatedAndChangedAndRecycledOnTheDay()
        {
            using (var work = new Work())
            {
                // The recycled web entry is saved to the world before the call that reads it.
                work.World.FindSite(Team).RecycleBin.Add(new SharePointWorld.RecycleBinItem { DirName = "sites/team", ItemType = "Web", DeletedDate = new System.DateTime(2025, 3, 10, 12, 0, 0) });
                work.World.Save();
                // The result is three counts joined by ";" for the day passed as day, month and
                // year. Another day gives "0;0;0", and a wrong password gives null.
                Assert.Equal("1;3;1", Adapter.SharePointSiteActivities(Team, 10, 3, 2025, Admin, Password, "sp2013", false));
                Assert.Equal("0;0;0", Adapter.SharePointSiteActivities(Team, 20, 2, 2025, Admin, Password, "sp2013", true));
                Assert.Null(Adapter.SharePointSiteActivities(Team, 10, 3, 2025, Admin, "wrong", "sp2013", false));
            }
        }
    }
}
