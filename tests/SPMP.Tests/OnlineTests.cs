/*
 * Checks the adapter's SharePoint Online jobs: connection testing, site and OneDrive sync into
 * table files, tenant site listing, change tokens, role assignment sync, plain HTTP calls, user
 * profiles and audit records. Most jobs write rows to a table file, and the Rows helper deletes
 * that file first so only the current call's rows are read back. A wrong password must give no
 * rows, a null or error text, not an exception. Change tokens come from the adapter and are passed
 * back into it, so changes are logged and saved in the world before the next call.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using SPMPAdapter;
using Xunit;

namespace SPMP.Tests
{
    public class OnlineTests
    {
        private const string AdminUrl = "https://contoso-admin.sharepoint.com";
        private const string User = "admin@contoso.onmicrosoft.com";
        private const string Password = "P@ssw0rd";
        private const string Marketing = "https://contoso.sharepoint.com/sites/marketing";
        private const string MarketingId = "970ec46b-44b5-5314-a6fb-a25d1c90e03a";
        private const string MarketingWebId = "7c7ac153-863f-536a-a899-b28926cfb57a";
        /// <summary>
        /// This is the token the adapter returns for the marketing site when nothing has been
        /// logged after it, and the tests compare it whole.
        /// </summary>
        private const string MarketingToken = "1;3;" + MarketingId + ";638771364000000000;20";
        private const string OneDrive = "https://contoso-my.sharepoint.com/personal/jane_contoso_com";
        private const string Jane = "i:0#.f|membership|jane@contoso.com";
        private const string Tom = "i:0#.f|membership|tom@contoso.com";

        /// <summary>The rows the call writes to ../temp/table.txt (none when it writes nothing).</summary>
        private static string[][] Rows(Work work, string table, Action call)
        {
            // Without this delete, a call that writes nothing would leave the previous rows in
            // place and the empty checks for wrong passwords could not pass.
            File.Delete(Path.Combine(work.Folder, "temp", table + ".txt"));
            call();
            return work.Rows(table, "~");
        }

        private static string[][] Online(Work work, string table, string password = Password)
        {
            // The table argument selects which table the sync writes, so one sync call is made per
            // table read back.
            return Rows(work, table, () => Adapter.syncingSharePointDataOnline(User, password, table, Marketing, "db", "wa", "farm", false, "~"));
        }

        private static string[][] OneDriveRows(Work work, string table, string password = Password)
        {
            return Rows(work, table, () => Adapter.syncingSharePointDataOneDrive(User, password, table, OneDrive, "farm", "~"));
        }

        private static string[][] RoleAssignments(Work work, string lastToken, string currentToken, string password = Password)
        {
            return Rows(work, "RoleAssignments", () => Adapter.syncingSPMPRoleAssignments(Marketing, User, password, "RoleAssignments", "db", "wa", "farm",
                "online", false, false, lastToken, currentToken, "~"));
        }

        [Fact]
        public void testConnectionOnlineTellsSuccessOrTheError()
        {
            using (new Work())
            {
                Assert.Equal("success", Adapter.testConnectionOnline(AdminUrl, User, Password));
                Assert.Contains("(401) Unauthorized", Adapter.testConnectionOnline(AdminUrl, User, "wrong"));
            }
        }

        [Fact]
        public void syncingSharePointDataOnlineWritesTheOnlineSiteTables()
        {
            using (var work = new Work())
            {
                string[] site = Assert.Single(Online(work, "SiteCollections"));
                Assert.Equal(new[] { MarketingId, "db", "wa", "farm", "Contoso Admin", "Marketing" }, site.Take(6));
                Assert.Equal(Marketing, site[7]);
                string[] web = Assert.Single(Online(work, "Sites"));
                Assert.Equal(new[] { MarketingWebId, MarketingId }, web.Take(2));
                Assert.Equal(new[] { Marketing, "Marketing" }, web.Skip(6).Take(2));
                // Each group row is reduced to its first cell starting with "Marketing ", and the
                // titles must come in this order.
                Assert.Equal(new[] { "Marketing Owners", "Marketing Visitors", "Marketing Members" }, Online(work, "Groups").Select(g => g.First(v => v.StartsWith("Marketing "))));
                // A wrong password writes nothing, so the freshly deleted table stays empty.
                Assert.Empty(Online(work, "SiteCollections", "wrong"));
            }
        }

        [Fact]
        public void siteCollectionsOnlineListsTheTenantSitesWithoutOneDrives()
        {
            using (var work = new Work())
            {
                // Maps the site URL to a value that the adapter copies into column 6 of that
                // site's row.
                string json = "{\"" + Marketing + "\":\"last\"}";
                string[] site = Assert.Single(Rows(work, "SiteCollectionsUrl", () => Adapter.siteCollectionsOnline(AdminUrl, User, Password, json, "SiteCollectionsUrl", "~")));
                Assert.Equal(new[] { MarketingId, Marketing }, site.Skip(3).Take(2));
                // After the id and URL come the mapped value, "True" and the site's current change
                // token.
                Assert.Equal(new[] { "last", "True", MarketingToken }, site.Skip(6));
                Assert.Empty(Rows(work, "SiteCollectionsUrl", () => Adapter.siteCollectionsOnline(AdminUrl, User, "wrong", json, "SiteCollectionsUrl", "~")));
                // A NoAccess lock empties column 5 and turns column 7 to "False", while the mapped
                // value still comes through.
                work.World.FindSite(Marketing).LockState = "NoAccess";
                work.World.Save();
                site = Assert.Single(Rows(work, "SiteCollectionsUrl", () => Adapter.siteCollectionsOnline(AdminUrl, User, Password, json, "SiteCollectionsUrl", "~")));
                Assert.Equal(new[] { Marketing, "", "last", "False" }, site.Skip(4).Take(4));
            }
        }

        [Fact]
        public void changeTokenJobsMoveOnlyWithAChangeAfterTheStartToken()
        {
            using (var work = new Work())
            {
                // With no change after the start token, the same token comes back.
                Assert.Equal(MarketingToken, Adapter.onlineSiteCollectionsChangeToken(AdminUrl, Marketing, User, Password, MarketingToken));
                Assert.Null(Adapter.onlineSiteCollectionsChangeToken(AdminUrl, Marketing, User, "wrong", MarketingToken));
                var marketing = work.World.FindSite(Marketing);
                var team = work.World.FindSite("http://sp2013.contoso.local/sites/team");
                // After two changes are logged on the marketing site, its token keeps the id
                // prefix and its last field becomes 22.
                work.World.LogChange(marketing, "List", "Add", marketing.RootWeb.Id);
                work.World.LogChange(marketing, "Web", "Update", marketing.RootWeb.Id);
                work.World.LogChange(team, "Web", "Update", team.RootWeb.Id);
                work.World.Save();
                string next = Adapter.onlineSiteCollectionsChangeToken(AdminUrl, Marketing, User, Password, MarketingToken);
                Assert.EndsWith(";22", next);
                Assert.StartsWith("1;3;" + MarketingId + ";", next);
                // The general call with its last flag false gives the same token as the online
                // call.
                Assert.Equal(next, Adapter.siteCollectionsChangeToken("farm", Marketing, User, Password, MarketingToken, false));
                string teamToken = "1;3;" + team.Id + ";638771364000000000;20";
                Assert.EndsWith(";23", Adapter.siteCollectionsChangeToken("farm", team.Url, "CONTOSO\\spadmin", Password, teamToken, true));
                Assert.Null(Adapter.siteCollectionsChangeToken("farm", team.Url, "CONTOSO\\spadmin", "wrong", teamToken, true));
            }
        }

        [Fact]
        public void syncingSPMPRoleAssignmentsWritesAllOrOnlyWebsChangedBetweenTheTokens()
        {
            using (var work = new Work())
            {
                // Empty tokens ask for a full sync: three rows on the root web, with the principal
                // in column 8 and the level in column 11.
                string[][] all = RoleAssignments(work, "", "");
                Assert.Equal(new[] { "Marketing Owners~Full Control", "Marketing Members~Edit", "Marketing Visitors~Read" }, all.Select(r => r[8] + "~" + r[11]));
                Assert.All(all, r => Assert.Equal(MarketingWebId, r[0]));
                // Equal tokens leave no changes between them, so nothing is written.
                Assert.Empty(RoleAssignments(work, MarketingToken, MarketingToken));
                var marketing = work.World.FindSite(Marketing);
                work.World.LogChange(marketing, "RoleAssignment", "AssignmentAdd", marketing.RootWeb.Id);
                work.World.Save();
                string next = Adapter.onlineSiteCollectionsChangeToken(AdminUrl, Marketing, User, Password, MarketingToken);
                // A role assignment change on the root web between the tokens makes the sync write
                // that web's rows again, cell for cell as in the full sync.
                Assert.Equal(all.Select(r => string.Join("~", r)), RoleAssignments(work, MarketingToken, next).Select(r => string.Join("~", r)));
                Assert.Empty(RoleAssignments(work, "", "", "wrong"));
            }
        }

        [Fact]
        public void httpJobsReadTheVersionHeaderAndTheAuthenticatedBody()
        {
            using (var work = new Work())
            {
                // Binding port 0 lets the system pick a free port, and the listener is stopped so
                // the HTTP server can take it.
                var free = new TcpListener(IPAddress.Loopback, 0);
                free.Start();
                int port = ((IPEndPoint)free.LocalEndpoint).Port;
                free.Stop();
                string site = SharePointWorld.StandInHttpServer.Start(port) + "/sites/marketing";
                try
                {
                    // The site's URL is pointed at the local server and saved, so the adapter's
                    // requests reach it.
                    work.World.FindSite(Marketing).Url = site;
                    work.World.Save();
                    Assert.Equal("16.0.0.25919", Adapter.getSharePointVersion(site));
                    // A path with no site behind it yields null.
                    Assert.Null(Adapter.getSharePointVersion(site.Replace("marketing", "none")));
                    string body = Adapter.doWebRequestCall(site + "/_api/web", User, Password);
                    Assert.Contains("\"Title\":\"Marketing\"", body);
                    Assert.Contains(MarketingWebId, body);
                    Assert.Null(Adapter.doWebRequestCall(site + "/_api/web", User, "wrong"));
                }
                finally
                {
                    // Stopping in finally frees the server even when an assertion fails.
                    SharePointWorld.StandInHttpServer.Stop();
                }
            }
        }

        [Fact]
        public void getODBUserProfilesListsTheProfilesWithAOneDrive()
        {
            using (var work = new Work())
            {
                string[] profile = Assert.Single(Rows(work, "ODBUserProfiles", () => Adapter.getODBUserProfiles(AdminUrl, User, Password, "ODBUserProfiles", "~")));
                // The row holds the claims login, display name, email and OneDrive URL with a
                // trailing slash.
                Assert.Equal(new[] { Jane, "Jane Doe", "jane@contoso.com", OneDrive + "/" }, profile);
                Assert.Empty(Rows(work, "ODBUserProfiles", () => Adapter.getODBUserProfiles(AdminUrl, User, "wrong", "ODBUserProfiles", "~")));
            }
        }

        [Fact]
        public void syncingSharePointDataOneDriveWritesFoldersDocumentsAndSharing()
        {
            using (var work = new Work())
            {
                // In each OneDrive table, column 4 holds the object's name.
                Assert.Equal(new[] { "Projects", "Drafts" }, OneDriveRows(work, "ODBFolders").Select(r => r[4]));
                string[][] documents = OneDriveRows(work, "ODBDocuments");
                Assert.Equal(new[] { "Notes.docx", "Plan.xlsx", "Draft proposal.docx" }, documents.Select(r => r[4]));
                Assert.Equal(new[] { Tom, "Tom Baker" }, documents[1].Skip(8).Take(2));
                // Sharing rows pair the object name in column 4 with a login in column 6 and its
                // level in column 9, listed object by object in this order.
                Assert.Equal(new[] { "Projects~" + Jane + "~Full Control", "Projects~" + Tom + "~Read", "Plan.xlsx~" + Jane + "~Full Control", "Plan.xlsx~" + Tom + "~Edit" },
                    OneDriveRows(work, "ODBObjectsVsUserSharing").Select(r => r[4] + "~" + r[6] + "~" + r[9]));
                Assert.Empty(OneDriveRows(work, "ODBDocuments", "wrong"));
            }
        }

        [Fact]
        public void syncSharePointOnlineAuditDataReturnsTheTenantRecordsAsJson()
        {
            using (new Work())
            {
                // The result is a JSON array whose records write dates in the /Date(milliseconds)/
                // form.
                string json = Adapter.syncSharePointOnlineAuditData(User, Password, "2025-03-01", "2025-03-31", "SharePointFileOperation", "ReturnLargeSet", "s1", 100);
                var records = System.Text.Json.JsonDocument.Parse(json).RootElement.EnumerateArray().ToArray();
                Assert.Contains("\"CreationDate\":\"\\/Date(1741539600000)\\/\",\"UserIds\":\"jane@contoso.com\"", json);
                Assert.Equal(new[] { "FileAccessed~tom@contoso.com", "FileUploaded~jane@contoso.com" },
                    records.Select(r => r.GetProperty("Operations").GetString() + "~" + r.GetProperty("UserIds").GetString()));
                // A wrong password gives null.
                Assert.Null(Adapter.syncSharePointOnlineAuditData(User, "wrong", "2025-03-01", "2025-03-31", "SharePointFileOperation", "ReturnLargeSet", "s2", 100));
            }
        }
    }
}
