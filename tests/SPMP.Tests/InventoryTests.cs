/*
 * Checks the Adapter's client-object-model inventory jobs against level sp2013 and sp2010 site
 * collections and a root site collection. Full syncs write one table per run; tests read it
 * through Work.Rows and project named columns with Cols. Cols finds each column's field index from
 * the property order of the matching SPManagerPlus row type, then sorts the rows so comparisons
 * ignore write order. The incremental tests run in a fixed order: a full sync with an empty token,
 * Token to take the site's change token, Change to apply edits, then a sync from that token. That
 * sync returns JSON of deleted ids and leaves only the changed items in the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;
using SPMPAdapter;
using Xunit;
using M = SPMP.SPManagerPlus;

namespace SPMP.Tests
{
    public class InventoryTests
    {
        private const string Team = "http://sp2013.contoso.local/sites/team", Legacy = "http://sp2013.contoso.local/sites/legacy", Admin = "CONTOSO\\spadmin", Pw = "P@ssw0rd";
        private const string Root = "https://contoso-admin.sharepoint.com";
        /// <summary>
        /// Expected Groups rows for Team: title, then the members joined by ",".
        /// </summary>
        private const string TeamGroups = "Team Site Owners|CONTOSO\\spadmin;Team Site Visitors|CONTOSO\\bjones,CONTOSO\\Domain Users;Team Site Members|CONTOSO\\jdoe,CONTOSO\\asmith";
        /// <summary>
        /// Column lists reused by several theory cases; the names must match property names of the
        /// row types below.
        /// </summary>
        private const string SiteCols = "title,websCount,listsCount,documentLibrariesCount,storageSize", WebCols = "title,parentWeb,documentLibrariesCount,hasUniqueRoleAssignments";
        private const string LibCols = "title,parentWebTitle,itemCount", FileCols = "name,authorLoginName,versionsCount", PermCols = "userLoginName,userPermissionEncoding";

        /// <summary>
        /// Maps each table to its row class; Lists and DocumentLibraries share SPMPList. A table
        /// missing here makes Cols throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<string, Type> RowTypes = new Dictionary<string, Type>
        {
            { "SiteCollections", typeof(M.SPMPSite) }, { "Sites", typeof(M.SPMPWeb) }, { "Lists", typeof(M.SPMPList) }, { "DocumentLibraries", typeof(M.SPMPList) },
            { "Groups", typeof(M.SPMPGroup) }, { "Users", typeof(M.SPMPUser) }, { "Folders", typeof(M.SPMPFolder) },
            { "Files", typeof(M.SPMPFile) }, { "RoleDefinitions", typeof(M.SPMPRoleDefinition) }, { "RoleAssignments", typeof(M.SPMPRoleAssignment) },
            { "ListRoleAssignments", typeof(M.SPMPListRoleAssignment) }, { "UserAndPermissions", typeof(M.SPMPUserPermissions) },
            { "SPMPUserAndGroup", typeof(M.SPMPUserAndGroup) }, { "SiteUsersInformation", typeof(M.SiteUsersInformation) },
            { "Documents", typeof(M.SPMPDocuments) }, { "DocumentPermissions", typeof(M.SPMPDocumentPermissions) },
        };

        /// <summary>The named columns of each row, joined by "|", the rows sorted and joined by ";".</summary>
        private static string Cols(Work work, string table, string columns)
        {
            // Relies on GetProperties returning the properties in the same order as the row's
            // fields. A misspelt column gives IndexOf -1, and indexing the row with it throws.
            var names = RowTypes[table].GetProperties().Select(p => p.Name).ToList();
            // For example, columns "title,itemCount" over the Tasks row give "Tasks|2". An empty
            // table gives "", which the Legacy library check relies on.
            return Sorted(work.Rows(table, "~").Select(r => string.Join("|", columns.Split(',').Select(c => r[names.IndexOf(c)]))));
        }

        /// <summary>
        /// Ordinal order, so expected and actual strings sort the same way whatever the culture;
        /// for example "10" sorts before "7".
        /// </summary>
        private static string Sorted(IEnumerable<string> rows) { return string.Join(";", rows.OrderBy(r => r, StringComparer.Ordinal)); }

        /// <summary>
        /// Called after a full sync and before Change, so the next incremental sync sees only the
        /// edits made in between.
        /// </summary>
        private static string Token(string url)
        {
            var ctx = new ClientContext(url);
            ctx.Load(ctx.Site, s => s.CurrentChangeToken);
            ctx.ExecuteQuery();
            return ctx.Site.CurrentChangeToken.StringValue;
        }

        /// <summary>
        /// Operations the action queues on the fresh context are sent together by the single
        /// ExecuteQuery, so the action cannot read results it depends on.
        /// </summary>
        private static void Change(string url, Action<ClientContext> change)
        {
            var ctx = new ClientContext(url);
            change(ctx);
            ctx.ExecuteQuery();
        }

        [Theory]
        [InlineData("sp2013", Team, "SiteCollections", SiteCols, "Team Site|3|2|4|5242880")]
        [InlineData("sp2013", Team, "Sites", WebCols, "Team Site||3|True;Projects|Team Site|1|True;Archive|Team Site|0|False")]
        [InlineData("sp2013", Team, "Lists", "title,itemCount", "Tasks|2;Announcements|2")]
        [InlineData("sp2013", Team, "DocumentLibraries", LibCols, "Policies|Team Site|6;Site Assets|Team Site|0;Documents|Team Site|5;Project Documents|Projects|1")]
        [InlineData("sp2013", Team, "Groups", "title,groupMembers", TeamGroups)]
        [InlineData("sp2013", Team, "Users", "userId,groups", "1|Team Site Owners;7|Team Site Members;8|Team Site Members;9|Team Site Visitors;10|Team Site Visitors")]
        [InlineData("sp2013", Team, "Folders", "name,parentFolderName,itemCount", "Policies||2;HR|Policies|2;Leave|HR|1;Finance|Policies|1;SiteAssets||0;TaxonomyHiddenList|Lists|0;Shared Documents||3;Contracts|Shared Documents|1;Reports|Shared Documents|1;Tasks|Lists|2;Announcements|Lists|2")]
        [InlineData("sp2013", Team, "Files", FileCols, "Code of Conduct.pdf|CONTOSO\\spadmin|0;Leave Policy.docx|CONTOSO\\asmith|2;Expenses.xlsx|CONTOSO\\jdoe|1;Welcome.docx|CONTOSO\\spadmin|0;Supplier Agreement.docx|CONTOSO\\jdoe|2;Q1 Report.xlsx|CONTOSO\\asmith|1")]
        [InlineData("sp2013", Team, "RoleDefinitions", "name,permissions", "Full Control|9223372036854775807;Design|1856438737919;Edit|1856436902639;Contribute|1856436900591;Read|756052856929;Limited Access|206292717568")]
        [InlineData("sp2013", Team, "RoleAssignments", "webTitle,memberId,roleDefinitions", "Team Site|3|Full Control;Team Site|5|Edit;Team Site|4|Read;Team Site|9|Contribute;Projects|3|Full Control;Projects|4|Read;Projects|7|Contribute")]
        [InlineData("sp2013", Team, "ListRoleAssignments", "title,userTitle,roledefinitions", "Tasks|Team Site Owners|Full Control;Tasks|Team Site Members|Contribute;Tasks|Alice Smith|Edit")]
        [InlineData("sp2013", Team, "UserAndPermissions", PermCols, "CONTOSO\\bjones|1856436900591")]
        [InlineData("sp2013", Team, "SPMPUserAndGroup", "userId,groupId", "1|3;9|4;10|4;7|5;8|5")]
        [InlineData("sp2013", Team, "SiteUsersInformation", "userId,isSiteAdmin", "1|True;7|False;8|False;9|False;10|False")]
        [InlineData("sp2010", Legacy, "SiteCollections", SiteCols, "Legacy Site|1|1|1|1048576")]
        [InlineData("sp2010", Legacy, "Sites", WebCols, "Legacy Site||1|True")]
        [InlineData("sp2010", Legacy, "Lists", "title,itemCount", "Links|1")]
        [InlineData("sp2010", Legacy, "DocumentLibraries", LibCols, "Shared Documents|Legacy Site|1")]
        [InlineData("sp2010", Legacy, "Groups", "title,groupMembers", "Legacy Site Owners|CONTOSO\\spadmin;Legacy Site Visitors|;Legacy Site Members|CONTOSO\\jdoe")]
        [InlineData("sp2010", Legacy, "Users", "userId,groups", "1|Legacy Site Owners;7|Legacy Site Members")]
        [InlineData("sp2010", Legacy, "Files", FileCols, "Handbook.doc|CONTOSO\\jdoe|0")]
        [InlineData("sp2010", Team, "UserAndPermissions", PermCols, "CONTOSO\\bjones|1856436900591")]
        [InlineData("sp2010", Legacy, "SPMPUserAndGroup", "userId,groupId", "1|3;7|5")]
        public void syncingSharePointDataOnPremiseWritesTheWorldsValues(string version, string url, string table, string columns, string expected)
        {
            using (var work = new Work())
            {
                // The "cdb", "wa" and "farm" values are passed as fixed ids. The expected rows are
                // re-sorted because Cols returns sorted rows.
                Assert.True(Adapter.syncingSharePointDataOnPremise(Admin, Pw, table, url, "cdb", "wa", "farm", version, false, "~"));
                Assert.Equal(Sorted(expected.Split(';')), Cols(work, table, columns));
            }
        }

        [Fact]
        public void syncingSharePointDataOnPremiseSkipsTheWebsWhosePermissionsTheAccountMayNotRead()
        {
            using (var work = new Work())
            {
                // Raises the Projects assignment of principal 7 to Full Control and saves it,
                // before syncing as the account that is user 7 in the Users cases.
                work.World.FindSite(Team).AllWebs().First(w => w.Title == "Projects").RoleAssignments.First(a => a.PrincipalId == 7).RoleDefinitions[0] = "Full Control";
                work.World.Save();
                Assert.True(Adapter.syncingSharePointDataOnPremise("CONTOSO\\jdoe", Pw, "RoleAssignments", Team, "cdb", "wa", "farm", "sp2013", false, "~"));
                // Only the Projects web's assignments are written; none of the root web's appear.
                Assert.Equal("Projects|3;Projects|4;Projects|7", Cols(work, "RoleAssignments", "webTitle,memberId"));
            }
        }

        [Fact]
        public void jobsOnARootSiteCollectionWriteWholeWebUrls()
        {
            using (var work = new Work())
            {
                Assert.True(Adapter.syncingSharePointDataOnPremise(Admin, Pw, "UserAndPermissions", Root, "cdb", "wa", "farm", "sp2010", false, "~"));
                // On a root site collection the url column holds the root with a trailing "/".
                Assert.Equal(Root + "/", Cols(work, "UserAndPermissions", "url"));
                string start = Token(Root);
                Change(Root, c => c.Web.EnsureUser("jane@contoso.com"));
                // After EnsureUser adds a user, the incremental user sync writes both rows with
                // the same root "/" URL.
                Adapter.syncingSPMPUser(Root, Admin, Pw, "Users", "cdb", "wa", "farm", "sp2010", false, start, "", "~");
                Assert.Equal(Root + "/;" + Root + "/", Cols(work, "Users", "webUrl"));
            }
        }

        [Fact]
        public void userAndPermissions2010JoinsTheLevelsOfEveryBinding()
        {
            using (var work = new Work())
            {
                // Grants Read and Design together to a new login on Legacy.
                Adapter.addPermissions(Legacy, Admin, Pw, "sp2010", false, "CONTOSO\\mlee", false, "Read,Design", false, false, false, 1, "Result", "~");
                Assert.True(Adapter.syncingSharePointDataOnPremise(Admin, Pw, "UserAndPermissions", Legacy, "cdb", "wa", "farm", "sp2010", false, "~"));
                // The single row's value equals the Design level's permissions in the Team
                // RoleDefinitions case.
                Assert.Equal("CONTOSO\\mlee|1856438737919", Cols(work, "UserAndPermissions", PermCols));
            }
        }

        [Fact]
        public void syncingSharePointDataSiteCollectionReadsLevel15And14Sites()
        {
            using (var work = new Work())
            {
                // The last argument is the compatibility level as a string, "15" or "14".
                Adapter.syncingSharePointDataSiteCollection(Admin, Pw, "SiteCollections", Team, "cdb", "wa", "farm", false, "~", "15");
                Assert.Equal("15c41f75-b791-5485-8ff5-d80fa817c596|Team Site|3|2|4", Cols(work, "SiteCollections", "id,title,websCount,listsCount,documentLibrariesCount"));
                Adapter.syncingSharePointDataSiteCollection(Admin, Pw, "Sites", Legacy, "cdb", "wa", "farm", false, "~", "14");
                Assert.Equal("Legacy Site|A SharePoint 2010 mode site|1", Cols(work, "Sites", "title,description,listsCount"));
            }
        }

        [Fact]
        public void syncingSPMPWebReadsAllWebsThenTheChangedOnesAndTheDeletedIds()
        {
            // An empty token makes a full read; the returned string is the JSON of deleted web
            // ids.
            Func<string, string, string, string> sync = (url, v, token) => Adapter.syncingSPMPWeb(url, Admin, Pw, "Sites", "cdb", "wa", "farm", v, false, token, "", "~");
            using (var work = new Work())
            {
                sync(Team, "sp2013", "");
                Assert.Equal("Archive;Projects;Team Site", Cols(work, "Sites", "title"));
                string token = Token(Team);
                Change(Team + "/projects", c => { c.Web.Title = "Project Hub"; c.Web.Update(); });
                Change(Team + "/archive", c => c.Web.DeleteObject());
                // One web is renamed and one deleted; the result carries a webId entry.
                Assert.Contains("\"webId\":\"13d5e217-4c15-59b2-b0c7-3f715051e42e\"", sync(Team, "sp2013", token));
                // The table now holds only the renamed web, with its parent title.
                Assert.Equal("Project Hub|Team Site", Cols(work, "Sites", "title,parentWeb"));

                token = Token(Legacy);
                Change(Legacy, c => { c.Web.Title = "Old Site"; c.Web.Update(); });
                // At sp2010 with only a rename, the result is "[]" and the table holds the changed
                // root web.
                Assert.Equal("[]", sync(Legacy, "sp2010", token));
                Assert.Equal("Old Site", Cols(work, "Sites", "title"));
            }
        }

        [Fact]
        public void syncingSPMPListReadsListsAndLibrariesThenTheChangedOnesAndTheDeletedIds()
        {
            Func<string, string, bool, string, string> sync = (url, v, libraries, token) =>
                Adapter.syncingSPMPList(url, Admin, Pw, libraries ? "DocumentLibraries" : "Lists", "cdb", "wa", "farm", v, libraries, false, token, "", "~");
            using (var work = new Work())
            {
                // Lists and libraries go to separate tables, chosen by the libraries flag.
                sync(Team, "sp2013", false, "");
                sync(Team, "sp2013", true, "");
                Assert.Equal("Announcements;Tasks", Cols(work, "Lists", "title"));
                Assert.Equal("Documents;Policies;Project Documents;Site Assets", Cols(work, "DocumentLibraries", "title"));
                string token = Token(Team);
                // Updates Tasks and Documents and deletes Announcements in one batch.
                Change(Team, c => { c.Web.Lists.GetByTitle("Tasks").Update(); c.Web.Lists.GetByTitle("Documents").Update(); c.Web.Lists.GetByTitle("Announcements").DeleteObject(); });
                // The lists sync reports the deleted list's id.
                Assert.Contains("\"listId\":\"747f7172-e657-5c40-a9dd-1a953b54b6f3\"", sync(Team, "sp2013", false, token));
                sync(Team, "sp2013", true, token);
                // Each table keeps only its own changed list, with its item count.
                Assert.Equal("Tasks|2", Cols(work, "Lists", "title,itemCount"));
                Assert.Equal("Documents|5", Cols(work, "DocumentLibraries", "title,itemCount"));

                token = Token(Legacy);
                Change(Legacy, c => { c.Web.Lists.GetByTitle("Links").Update(); c.Web.Lists.GetByTitle("Shared Documents").DeleteObject(); });
                sync(Legacy, "sp2010", false, token);
                // The deleted Legacy library is reported by the libraries sync; the lists sync's
                // return at the line before is not checked.
                Assert.Contains("\"listId\":\"10ad5746-9042-586f-9482-9b89557070e3\"", sync(Legacy, "sp2010", true, token));
                Assert.Equal("Links", Cols(work, "Lists", "title"));
                // No library row remains, so Cols returns "".
                Assert.Equal("", Cols(work, "DocumentLibraries", "title"));
            }
        }

        [Fact]
        public void syncingSPMPDocumentsReadsDocumentsAndUniquePermissionsThenTheChangedOnesAndTheDeletedIds()
        {
            // Writes "Documents" and also "DocumentPermissions", which the call never names.
            Func<string, string, string, string> sync = (url, v, token) => Adapter.syncingSPMPDocuments(url, Admin, Pw, "Documents", "farm", v, false, token, "", "~");
            using (var work = new Work())
            {
                sync(Team, "sp2013", "");
                // The owner column has one entry per document, duplicates kept.
                Assert.Equal("Alice Smith;Alice Smith;John Doe;John Doe;John Doe;SharePoint Admin;SharePoint Admin", Cols(work, "Documents", "owner"));
                Assert.Equal("Alice Smith|Contribute;Bob Jones|Read;Team Site Owners|Full Control;Team Site Owners|Full Control", Cols(work, "DocumentPermissions", "memberTitle,roleDefinitions"));
                string token = Token(Team);
                // Updates item 2 and deletes item 5 of Documents in one batch.
                Change(Team, c => { List docs = c.Web.Lists.GetByTitle("Documents"); docs.GetItemById(2).Update(); docs.GetItemById(5).DeleteObject(); });
                // The result carries the deleted document's id.
                Assert.Contains("\"documentId\":\"3d9ad085-bd99-5d2f-9595-dadd7d70bdc6\"", sync(Team, "sp2013", token));
                // Both tables now hold only the updated document and its permission rows.
                Assert.Equal("Supplier Agreement.docx|48213", Cols(work, "Documents", "title,documentSize"));
                Assert.Equal("Alice Smith|Contribute;Team Site Owners|Full Control", Cols(work, "DocumentPermissions", "memberTitle,roleDefinitions"));

                sync(Legacy, "sp2010", "");
                // The sp2010 full sync replaces the rows with Legacy's single document and its
                // size.
                Assert.Equal("Handbook.doc|98304", Cols(work, "Documents", "title,documentSize"));
            }
        }

        [Theory]
        [InlineData("sp2013", Team)]
        [InlineData("sp2010", Legacy)]
        public void syncingSPMPGroupReadsGroupsThenTheAddedOneAndTheDeletedId(string version, string url)
        {
            // An empty token makes a full read; the result is JSON of deleted group ids.
            Func<string, string> sync = token => Adapter.syncingSPMPGroup(url, Admin, Pw, "Groups", "cdb", "wa", "farm", version, false, token, "", "~");
            using (var work = new Work())
            {
                sync("");
                Assert.Equal("3;4;5", Cols(work, "Groups", "groupId"));
                string start = Token(url);
                // Adds the Auditors group and removes group 4 in one batch.
                Change(url, c => { c.Web.SiteGroups.Add(new GroupCreationInformation { Title = "Auditors", Description = "Audit" }); c.Web.SiteGroups.RemoveById(4); });
                // The group id appears as an unquoted JSON number.
                Assert.Contains("\"groupId\":4", sync(start));
                // Only the added group remains in the table, owned by the admin account.
                Assert.Equal("Auditors|Audit|SharePoint Admin", Cols(work, "Groups", "title,description,ownerTitle"));
            }
        }

        [Theory]
        [InlineData("sp2013", Team, "1;10;7;8;9")]
        [InlineData("sp2010", Legacy, "1;7")]
        public void syncingSPMPUserReadsUsersThenTheAddedOneAndTheDeletedId(string version, string url, string users)
        {
            // An empty token makes a full read; the result is JSON of deleted user ids.
            Func<string, string> sync = token => Adapter.syncingSPMPUser(url, Admin, Pw, "Users", "cdb", "wa", "farm", version, false, token, "", "~");
            using (var work = new Work())
            {
                sync("");
                // The ids are ordinally sorted, so for Team "10" comes before "7".
                Assert.Equal(users, Cols(work, "Users", "userId"));
                string start = Token(url);
                // Adds one user and removes user 7 in one batch.
                Change(url, c => { c.Web.EnsureUser("CONTOSO\\mlee"); c.Web.SiteUsers.RemoveById(7); });
                Assert.Contains("\"userId\":7", sync(start));
                string[] rows = Cols(work, "Users", "loginName,title").Split(';');
                Assert.Contains("CONTOSO\\mlee|Mary Lee", rows);
                // The row for the removed user 7 is absent after the incremental sync.
                Assert.DoesNotContain("CONTOSO\\jdoe|John Doe", rows);
            }
        }
    }
}
