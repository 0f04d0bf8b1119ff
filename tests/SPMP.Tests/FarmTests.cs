/*
 * Runs the farm-level PowerShell jobs of the Adapter with isServerSide set to true and checks the
 * rows they write and the values they return. Most tests run one job, then read the written table
 * through work.Rows, split on "~". They compare whole rows, rejoined with "~", or chosen columns
 * against expected strings built from the id constants. Some tests change farm state through one
 * job and observe it by re-running the sync; others read work.World directly. The last test runs
 * the jobs without server side. It checks that they write no rows and log a remoting transport
 * exception.
 */
using System;
using System.Linq;
using SPMPAdapter;
using Xunit;

namespace SPMP.Tests
{
    /// <summary>The farm's PowerShell jobs, run as on the farm server itself (isServerSide = true).</summary>
    public class FarmTests
    {
        private const string Admin = "CONTOSO\\spadmin";
        private const string Password = "P@ssw0rd";
        private const string Server = "SP2013APP";
        private const string Team = "http://sp2013.contoso.local/sites/team";
        private const string Legacy = "http://sp2013.contoso.local/sites/legacy";
        private const string Farm = "47d91449-dba9-5358-95bc-c685b37d7239";
        private const string WebApp = "cee31623-86ab-5c12-b80c-362e228022b6";
        private const string ContentDb = "53bce25b-1ba5-5dca-86fe-391cd9ecd2de";
        private const string TeamId = "15c41f75-b791-5485-8ff5-d80fa817c596";
        private const string LegacyId = "fa5b3ce6-9d4f-59c7-9533-1380060e7793";
        private const string TeamWebId = "6a1200a9-6c7c-573a-aa50-fa769f39554d";
        private const string TeamCreatedTicks = "638409060000000000";
        /// <summary>
        /// The exception type name expected in the log when a job runs with isServerSide false and
        /// needs a WS-Management client.
        /// </summary>
        private const string WsManMissing = "System.Management.Automation.Remoting.PSRemotingTransportException";

        /// <summary>
        /// Syncs one table with the shared credentials and "~" as separator. isServerSide defaults
        /// to true, and only the last test passes false.
        /// </summary>
        private static void sync(string table, bool isServerSide = true)
        {
            Adapter.syncingSharePointDataPowershellWsMan(Admin, Password, Server, table, "sp2013", isServerSide, "~", "0", false, "All");
        }

        /// <summary>
        /// Rejoins each row's fields with "~" so a whole row can be compared with one expected
        /// string.
        /// </summary>
        private static string[] lines(Work work, string table)
        {
            return work.Rows(table, "~").Select(r => string.Join("~", r)).ToArray();
        }

        /// <summary>
        /// count is the expected number of rows and row is the index checked. StartsWith lets a row
        /// carry more trailing fields than the expected text names. For example, "Sites" must hold
        /// 4 rows, and the one at index 1 is the Projects web under Team.
        /// </summary>
        [Theory]
        [InlineData("Farms", 1, 0, Farm + "~SharePoint_Config~15.0.5023.1000~Online~CONTOSO\\spadmin~SP2013APP;~1~2~2~2~4~300~")]
        [InlineData("WebApplications", 2, 1, WebApp + "~" + Farm + "~SharePoint_Config~SharePoint - 80~SharePoint - 80~1~http://sp2013.contoso.local/~False~2~1~")]
        [InlineData("ContentDatabases", 2, 1, ContentDb + "~" + Farm + "~SharePoint_Config~" + WebApp + "~SharePoint - 80~WSS_Content~1~Online~SQL01~Nil~200~2~4~")]
        [InlineData("SiteCollectionsUrl", 2, 0, Farm + "~" + WebApp + "~" + ContentDb + "~" + TeamId + "~" + Team + "~" + TeamCreatedTicks + "~~True")]
        [InlineData("SiteCollectionsAuditMask", 2, 0, Farm + "~" + TeamId + "~" + Team + "~24~")]
        [InlineData("SiteCollections", 2, 0, TeamId + "~" + ContentDb + "~" + WebApp + "~" + Farm + "~SharePoint Admin~Team Site~1705309200000~" + Team + "~3~2~4~5242880~False~Nil~True")]
        [InlineData("Sites", 4, 1, "0a9f4bf8-3a97-56c3-a14a-b73026de4725~" + TeamId + "~" + ContentDb + "~" + WebApp + "~" + Farm + "~" + TeamWebId + "~" + Team + "/projects~Projects~1714640400000~")]
        public void syncingSharePointDataPowershellWsManWritesTheFarmsTables(string table, int count, int row, string expected)
        {
            using (var work = new Work())
            {
                sync(table);
                string[] rows = lines(work, table);
                Assert.Equal(count, rows.Length);
                Assert.StartsWith(expected, rows[row]);
            }
        }

        [Fact]
        public void getSingleSiteCollectionDataForWritesOnlyThatSiteCollection()
        {
            using (var work = new Work())
            {
                // Only Team's webs are written: three rows, each with TeamId in column 1. Columns
                // 12 and 13 are checked per web in row order.
                Assert.True(Adapter.getSingleSiteCollectionDataFor(Admin, Password, Server, Team, "Sites", "sp2013", "~", true, false));
                Assert.Equal(new[] { "Team Site", "Projects", "Archive" }, work.Rows("Sites", "~").Select(r => r[7]));
                Assert.All(work.Rows("Sites", "~"), r => Assert.Equal(TeamId, r[1]));
                Assert.Equal(new[] { "2~3", "0~1", "0~0" }, work.Rows("Sites", "~").Select(r => r[12] + "~" + r[13]));
                Assert.True(Adapter.getSingleSiteCollectionDataFor(Admin, Password, Server, Legacy, "SiteCollectionsAuditMask", "sp2013", "~", true, false));
                // Each row is cut after its last "~", so the final field is not compared; Legacy's
                // audit mask in column 3 is 0.
                Assert.Equal(new[] { Farm + "~" + LegacyId + "~" + Legacy + "~0~" }, lines(work, "SiteCollectionsAuditMask").Select(l => l.Substring(0, l.LastIndexOf('~') + 1)));
            }
        }

        [Fact]
        public void getAuditDataWritesTheEntriesSinceTheStartLessTheRestrictedAndReturnsTheNextStart()
        {
            using (var work = new Work())
            {
                // The start is passed as text, and the returned next start must parse to a
                // DateTime equal to the exact second shown. Only the two listed entries are
                // written, in this order.
                string next = Adapter.getAuditData(Admin, Password, Server, Team, "AuditData", "sp2013", true, "~", "2025-03-10T09:00:00", 30, "View", false);
                Assert.Equal(new DateTime(2025, 3, 10, 11, 20, 1), Convert.ToDateTime(next));
                Assert.Equal(new[]
                {
                    TeamId + "~0a9f4bf8-3a97-56c3-a14a-b73026de4725~Web~1~sites/team/projects~Url~1741597500000~SecRoleBindUpdate~SharePoint~~<roleId>1073741827</roleId><principalId>7</principalId>~SP2013APP~10.0.0.10",
                    TeamId + "~542393d6-4c12-533d-adba-024dd1069ee4~Document~8~sites/team/Shared Documents/Contracts/Supplier Agreement.docx~Url~1741605600000~Update~SharePoint~~~WKS-08~10.0.0.58",
                }, lines(work, "AuditData"));
                // No start time: the last initialAuditNeededFor days only, none of them in the world.
                Assert.Equal("", Adapter.getAuditData(Admin, Password, Server, Team, "AuditData", "sp2013", true, "~", "", 1, "", false));
                // The two rows from the first call are gone, so the second call's write replaced
                // the table's earlier contents.
                Assert.Empty(work.Rows("AuditData", "~"));
            }
        }

        [Fact]
        public void updateAuditMaskSetsTheMaskOfUnauditedSitesOrOfAllAndRefusesAnInvalidMask()
        {
            using (var work = new Work())
            {
                // Re-syncs the mask table before reading column 3, so each assertion sees the
                // state after the preceding update. The rows come as Team, then Legacy.
                Func<string[]> masks = () => { sync("SiteCollectionsAuditMask"); return work.Rows("SiteCollectionsAuditMask", "~").Select(r => r[3]).ToArray(); };
                // Team keeps its 24 and only Legacy, whose mask was 0, takes 12.
                Adapter.updateAuditMask(Server, Admin, Password, "sp2013", "12", "", true, false, false, false);
                Assert.Equal(new[] { "24", "12" }, masks());
                // With the later flags set, both masks become 4 and retention "15" lands on
                // Legacy.
                Adapter.updateAuditMask(Server, Admin, Password, "sp2013", "4", "15", true, false, true, true);
                Assert.Equal(new[] { "4", "4" }, masks());
                Assert.Equal(15, work.World.FindSite(Legacy).AuditLogTrimmingRetention);
                // A non-numeric mask changes nothing and is refused with a log entry naming the
                // mask.
                Adapter.updateAuditMask(Server, Admin, Password, "sp2013", "View", "", true, false, true, false);
                Assert.Equal(new[] { "4", "4" }, masks());
                Assert.Contains("updateAuditMask invalid events mask View", work.Log());
            }
        }

        [Fact]
        public void getSiteCollectionsWritesTheSiteCollectionsCreatedAfterTheTicksUpToTheLimit()
        {
            using (var work = new Work())
            {
                // Team's created ticks exceed the "636000000000000000" threshold, so its row is
                // listed in the same form as in "SiteCollectionsUrl".
                Adapter.getSiteCollections(Admin, Password, Server, "NewSites", "sp2013", "~", "636000000000000000", "All", true, false);
                Assert.Equal(new[] { Farm + "~" + WebApp + "~" + ContentDb + "~" + TeamId + "~" + Team + "~" + TeamCreatedTicks + "~~True" }, lines(work, "NewSites"));
                // With threshold "0" and limit "1", exactly one row is written, Team's, replacing
                // the earlier contents.
                Adapter.getSiteCollections(Admin, Password, Server, "NewSites", "sp2013", "~", "0", "1", true, false);
                Assert.Equal(new[] { TeamId }, work.Rows("NewSites", "~").Select(r => r[3]));
            }
        }

        [Fact]
        public void getDeletedSiteCollectionsReturnsTheFarmsDeletedSitesAsJson()
        {
            using (new Work())
            {
                // The result is a JSON array of objects, each with siteId and webApplicationId.
                Assert.Equal("[{\"siteId\":\"a2a70eac-c320-537b-8b27-6460d3c7745a\",\"webApplicationId\":\"" + WebApp + "\"}]",
                    Adapter.getDeletedSiteCollections(Admin, Password, Server, "sp2013", true, false));
            }
        }

        [Fact]
        public void getAnalyticsDataForWritesTheDaysAndTheMonthsHitsAndUsers()
        {
            using (var work = new Work())
            {
                // The day is given both as day, month and year and as the millisecond value that
                // appears in the written row. The row holds the site id, URL, that value and four
                // counts.
                Adapter.getAnalyticsDataFor(Admin, Password, Server, Team, "Analytics", "sp2013", true, "~", 10, 3, 2025, 1741564800000, false);
                Assert.Equal(new[] { TeamId + "~" + Team + "~1741564800000~210~9~375~9" }, lines(work, "Analytics"));
            }
        }

        [Fact]
        public void getSharePointSearchDataForWritesTheDaysTopQueries()
        {
            using (var work = new Work())
            {
                // Assert.Equal on arrays is order-sensitive, so the queries must come out highest
                // count first: 14, then 6.
                Adapter.getSharePointSearchDataFor(Admin, Password, Server, Team, "Search", "sp2013", true, "~", 10, 3, 2025, 1741564800000, false, 5);
                Assert.Equal(new[] { TeamId + "~" + Team + "~1741564800000~budget~14", TeamId + "~" + Team + "~1741564800000~contract~6" }, lines(work, "Search"));
            }
        }

        [Fact]
        public void enableAuditingOnPremiseSetsTheSitesAuditFlagsAndTrimming()
        {
            using (var work = new Work())
            {
                // One result row goes to "mgmt/Results": the URL, "-", the scope, then the numeric
                // argument 7. Column 4 is skipped and the rest must read Success. "View,Update"
                // yields flags 20, and trimming is on with retention 20. Team, not targeted, keeps
                // 24.
                Adapter.enableAuditing(Legacy, Admin, Password, "sp2013", Server, false, true, "View,Update", "20", true, 7, "Results", "~");
                string[] result = work.Rows("mgmt/Results", "~").Single();
                Assert.Equal(new[] { Legacy, "-", "Site Collection", "7" }, result.Take(4));
                Assert.Equal(new[] { "Success", "Audit Settings changed successfully." }, result.Skip(5));
                var site = work.World.FindSite(Legacy);
                Assert.Equal(20, site.AuditFlags);
                Assert.True(site.TrimAuditLog);
                Assert.Equal(20, site.AuditLogTrimmingRetention);
                Assert.Equal(24, work.World.FindSite(Team).AuditFlags);

                // Against Team with "sp2016", "Update" alone yields flags 16 and retention 30. The
                // three values are compared as one tuple.
                Adapter.enableAuditing(Team, Admin, Password, "sp2016", Server, false, true, "Update", "30", true, 8, "Results", "~");
                Assert.Equal("Success", work.Rows("mgmt/Results", "~").Last()[5]);
                Assert.Equal((16, true, 30), (work.World.FindSite(Team).AuditFlags, work.World.FindSite(Team).TrimAuditLog, work.World.FindSite(Team).AuditLogTrimmingRetention));
            }
        }

        [Fact]
        public void withoutServerSideTheJobsNeedAWsManClientAndLogTheFailure()
        {
            using (var work = new Work())
            {
                // Without server side the sync writes no Farms rows and logs the helper's
                // exception.
                sync("Farms", false);
                Assert.Empty(work.Rows("Farms", "~"));
                Assert.Contains("syncingSharePointDataPowershellWsManHelper Exception " + WsManMissing, work.Log());
                // The single-site job returns false here, writes no Sites rows and logs its
                // runspace exception.
                Assert.False(Adapter.getSingleSiteCollectionDataFor(Admin, Password, Server, Team, "Sites", "sp2013", "~", false, false));
                Assert.Empty(work.Rows("Sites", "~"));
                Assert.Contains("getRunspace Exception " + WsManMissing, work.Log());
            }
        }
    }
}
