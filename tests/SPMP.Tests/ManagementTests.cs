/*
 * Runs the adapter's permission and group management calls against the SharePoint model held by
 * Work, then reads back the rows written under mgmt/ and the model itself to see what changed.
 * Most calls take the site URL, credentials, a version string and an operation id that reappears
 * in their rows, and end with the table name and the cell separator. Has matches whole cells in
 * any row, Roles and Group read role names and member ids straight from the model, and Scopes
 * fixes five securable objects whose index order the assertions rely on. Wrong passwords, missing
 * users, missing groups and inheriting objects must yield a Failed row, not an exception.
 */
using System.Linq;
using SharePointWorld;
using SPMPAdapter;
using Xunit;

namespace SPMP.Tests
{
    // Result rows: siteUrl~userName~objectType~operationId~occured~status~details;
    // Check rows: objectType~objectUrl~operationId~siteUrl~siteName~objectTitle~isInherited~givenBy~permissions.
    public class ManagementTests
    {
        private const string Team = "http://sp2013.contoso.local/sites/team", Projects = Team + "/projects";
        private const string Legacy = "http://sp2013.contoso.local/sites/legacy", Marketing = "https://contoso.sharepoint.com/sites/marketing";
        /// <summary>
        /// V is the on-premises version string passed to most calls; calls against the admin center
        /// pass "online" instead.
        /// </summary>
        private const string Admin = "CONTOSO\\spadmin", Pw = "P@ssw0rd", V = "sp2013";
        private const string Mary = "CONTOSO\\mlee", Bob = "CONTOSO\\bjones", John = "CONTOSO\\jdoe", Alice = "CONTOSO\\asmith", Nobody = "CONTOSO\\nobody";
        private const string Members = "Team Site Members", R = "Result";
        // The admin center: a root site collection, its root web's server-relative URL "/".
        private const string Root = "https://contoso-admin.sharepoint.com", RootAdmin = "admin@contoso.onmicrosoft.com", Jane = "jane@contoso.com";

        /// <summary>
        /// Every management call in these tests writes its outcome rows to the mgmt/Result table.
        /// </summary>
        private static string[][] Rows(Work w) => w.Rows("mgmt/" + R, "~");

        /// <summary>
        /// r.Contains compares whole cells, so each expected value must equal a cell exactly,
        /// spacing included; on failure the message lists every row.
        /// </summary>
        private static void Has(string[][] rows, params string[] cells) =>
            Assert.True(rows.Any(r => cells.All(r.Contains)), "no row with " + string.Join(", ", cells) + " in\n" + string.Join("\n", rows.Select(r => string.Join("~", r))));

        /// <summary>
        /// Runs checkPermissions on the team site as the admin with operation id 7, passing direct
        /// and byGroup straight through, and returns the rows it wrote to mgmt/Check.
        /// </summary>
        private static string[][] Check(Work w, string user, bool direct, bool byGroup, bool isGroup = false)
        {
            Adapter.checkPermissions(Team, Admin, Pw, V, false, user, isGroup, true, true, true, direct, byGroup, 7, "Check", "~");
            return w.Rows("mgmt/Check", "~");
        }

        private static SiteCollection Site(Work w, string url = Team) => w.World.FindSite(url);

        /// <summary>
        /// The tests index this array: 0 is the root web, 1 the Projects subsite, 2 the Tasks list,
        /// 3 the Code of Conduct item and 4 the Board minutes item.
        /// </summary>
        private static ISecurable[] Scopes(Work w)
        {
            SiteCollection s = Site(w);
            var lists = s.AllLists().ToList();
            return new ISecurable[] { s.RootWeb, s.AllWebs().First(x => x.Title == "Projects"), lists.First(l => l.Title == "Tasks"),
                lists.First(l => l.Title == "Policies").Items.First(i => i.Title == "Code of Conduct"), lists.First(l => l.Title == "Announcements").Items.First(i => i.Title == "Board minutes") };
        }

        /// <summary>
        /// Joins the role names of every assignment held by the principal id; the result is "" when
        /// it holds none, as after a removal.
        /// </summary>
        private static string Roles(ISecurable o, int principalId) =>
            string.Join(",", o.RoleAssignments.Where(a => a.PrincipalId == principalId).SelectMany(a => a.RoleDefinitions));

        /// <summary>
        /// Member ids are read from the given site collection, which is why the legacy checks look
        /// a user's id up through Site(w, Legacy).
        /// </summary>
        private static int[] Group(Work w, string title, string url = Team) => Site(w, url).Groups.First(g => g.Title == title).UserIds.ToArray();

        private static int Id(Work w, string login) => Site(w).FindUser(login).Id;

        [Fact]
        public void addPermissionsCascadesToSubsiteListAndItemsAndCheckPermissionsShowsTheLevel()
        {
            using (var w = new Work())
            {
                // With the three flags set, Design is granted on the site and handed down to the
                // subsite, lists and items, giving one Success row per scope touched, six in all.
                Adapter.addPermissions(Team, Admin, Pw, V, false, Mary, false, "Design", true, true, true, 5, R, "~");
                string[][] rows = Rows(w);
                Has(rows, Team, Mary, "Site", "5", "Success");
                Has(rows, Projects, Mary, "Site", "Success", "Design, permissions assigned to " + Projects + " successfully.");
                Has(rows, Team, "List", "Success", "Design, permissions assigned to List Tasks sucessfully.");
                Has(rows, Team, "Document", "Success", "Design, permissions assigned to List Policies sucessfully.");
                Has(rows, Team, "Document", "Success", "Design, permissions assigned to List Documents sucessfully.");
                Has(rows, Team, "List item", "Success", "Design, permissions assigned to List Announcements sucessfully.");
                Assert.Equal(6, rows.Length);
                // Every scope must now hold exactly Design for the user, with no other level
                // joined in.
                Assert.All(Scopes(w), o => Assert.Equal("Design", Roles(o, Id(w, Mary))));

                string[][] check = Check(w, Mary, true, false);
                foreach (string title in new[] { "Team Site", "Projects", "Tasks", "Code of Conduct", "Board minutes" })
                    Has(check, title, "directly", "Design");

                // An unknown login fails the call under operation id 6, and the reason is checked
                // in the log.
                Adapter.addPermissions(Team, Admin, Pw, V, false, Nobody, false, "Design", false, false, false, 6, R, "~");
                Has(Rows(w), Team, "6", "Failed");
                Assert.Contains("The user does not exist or is not unique.", w.Log());
                // With the "online" version string the call acts on the admin center's root web,
                // so the row carries Root + "/" rather than Root.
                Adapter.addPermissions(Root, RootAdmin, Pw, "online", false, Jane, false, "Read", false, false, false, 7, R, "~");
                Has(Rows(w), Root + "/", "7", "Success", "Read, permissions assigned to " + Root + "/ successfully.");
            }
        }

        [Fact]
        public void removePermissionsTakesOneLevelOrAllAtEveryLevel()
        {
            using (var w = new Work())
            {
                // The archive subsite inherits, so removal there fails and the root web keeps
                // Contribute for id 9, the Bob login's id as the group listing test shows.
                Adapter.removePermissions(Team + "/archive", Admin, Pw, V, false, Bob, false, "Contribute", false, false, false, false, 4, R, "~");
                Has(Rows(w), "4", "Failed", "This operation is not allowed on an object that inherits permissions.");
                Assert.Equal("Contribute", Roles(Scopes(w)[0], 9));

                Adapter.removePermissions(Team, Admin, Pw, V, false, Bob, false, "Contribute", true, true, true, false, 5, R, "~");
                // Cells match exactly, so the extra spaces in this message must be kept as
                // written.
                Has(Rows(w), Team, Bob, "Site", "Success", "Contribute,  permissions   removed from " + Team + "  successfully.");
                // After Contribute is removed at every level, the root web and Board minutes hold
                // nothing for id 9, while Code of Conduct keeps its separate Read.
                Assert.Equal(new[] { "", "Read", "" }, new[] { 0, 3, 4 }.Select(i => Roles(Scopes(w)[i], 9)));

                // An empty level name with the last flag set removes whatever remains, including
                // the Read left on Code of Conduct.
                Adapter.removePermissions(Team, Admin, Pw, V, false, Bob, false, "", true, true, true, true, 6, R, "~");
                Has(Rows(w), Team, Bob, "Document", "Success");
                Assert.Equal("", Roles(Scopes(w)[3], 9));
                Adapter.removePermissions(Root, RootAdmin, Pw, "online", false, RootAdmin, false, "Full Control", false, false, false, false, 7, R, "~");
                Has(Rows(w), Root + "/", "7", "Success");
            }
        }

        [Fact]
        public void copyPermissionsGivesTheSecondUserTheFirstUsersLevelsAndGroups()
        {
            using (var w = new Work())
            {
                // Bob is the source and Mary the target, so his Contribute and Read levels and his
                // Team Site Visitors membership are copied to her.
                Adapter.copyPermissions(Team, Admin, Pw, V, false, Bob, false, Mary, false, true, true, true, true, 5, R, "~");
                string[][] rows = Rows(w);
                Has(rows, Team, Mary, "Site", "Success", "Contribute  permissions copied from " + Bob + " successfully.");
                Has(rows, Team, "Team Site Visitors", "SharePoint Group", "Success", Mary + " added to Group Team Site Visitors successfully.");
                Assert.Equal(new[] { "Contribute", "Read", "Contribute" }, new[] { 0, 3, 4 }.Select(i => Roles(Scopes(w)[i], Id(w, Mary))));
                Assert.Contains(Id(w, Mary), Group(w, "Team Site Visitors"));

                // A wrong password fails at the site collection level and reports the server's 401
                // text.
                Adapter.copyPermissions(Team, Admin, "wrong", V, false, Bob, false, Mary, false, true, true, true, true, 6, R, "~");
                Has(Rows(w), Team, Mary, "Site Collection", "6", "Failed", "The remote server returned an error: (401) Unauthorized.");
                Adapter.copyPermissions(Root, RootAdmin, Pw, "online", false, RootAdmin, false, Jane, false, false, false, false, false, 7, R, "~");
                Has(Rows(w), Root + "/", "7", "Success");
            }
        }

        [Fact]
        public void movePermissionsTakesTheUsersLevelsAndGroupsAway()
        {
            using (var w = new Work())
            {
                // Moving the John login's permissions takes his Contribute off the Projects
                // subsite and removes him from the members group; 7 is his user id.
                Adapter.movePermissions(Team, Admin, Pw, V, false, John, false, true, false, false, true, 5, R, "~");
                string[][] rows = Rows(w);
                Has(rows, Projects, John, "Site", "Success", "Contribute  permissions moved from " + John + " successfully.");
                Has(rows, Team, Members, "SharePoint Group", "Success", John + " removed from Group " + Members + " successfully.");
                Assert.Equal("", Roles(Scopes(w)[1], 7));
                Assert.DoesNotContain(7, Group(w, Members));

                // Moving from an inheriting web fails, and the root web keeps Contribute for id 9.
                Adapter.movePermissions(Team + "/archive", Admin, Pw, V, false, Bob, false, true, false, false, false, 6, R, "~");
                Has(Rows(w), Team + "/archive", "6", "Failed", "This operation is not allowed on an object that inherits permissions.");
                Assert.Equal("Contribute", Roles(Scopes(w)[0], 9));

                Adapter.movePermissions(Team, Admin, "wrong", V, false, Bob, false, true, false, false, true, 7, R, "~");
                Has(Rows(w), Team, Bob, "Site Collection", "7", "Failed", "The remote server returned an error: (401) Unauthorized.");
                Adapter.movePermissions(Root, RootAdmin, Pw, "online", false, RootAdmin, false, false, false, false, false, 8, R, "~");
                Has(Rows(w), Root + "/", "8", "Success");
            }
        }

        [Fact]
        public void checkPermissionsShowsLevelsGivenDirectlyAndByGroup()
        {
            using (var w = new Work())
            {
                // Alice must appear with Edit on the site through the members group, Contribute on
                // Tasks through that group, and a direct Edit on Tasks.
                string[][] rows = Check(w, Alice, true, true);
                Has(rows, "Site", Team, "Team Site", Members, "Edit");
                Has(rows, "List", "Tasks", Members, "Contribute");
                Has(rows, "List", "Tasks", "directly", "Edit");
                // The direct entry on Projects carries an empty permissions cell, and the
                // isInherited column is "False" on every row.
                Assert.Equal("", rows.Single(r => r[5] == "Projects" && r[7] == "directly")[8]);
                Assert.DoesNotContain(rows, r => r[7] == "Team Site Visitors");
                Assert.All(rows, r => Assert.Equal("False", r[6]));

                // Passing the group name with isGroup true checks the group itself, and all its
                // levels are reported as given directly.
                rows = Check(w, "Team Site Visitors", true, false, true);
                Has(rows, "Site", "Team Site", "directly", "Read");
                Has(rows, "Projects", "directly", "Read");

                // A failed login writes an error row typed Site Collection instead of throwing.
                Adapter.checkPermissions(Team, Admin, "wrong", V, false, Alice, false, true, true, true, true, true, 8, "Check", "~");
                Has(w.Rows("mgmt/Check", "~"), "Site Collection", Team, "8", "Error!  The remote server returned an error: (401) Unauthorized.");
                Adapter.checkPermissions(Root, RootAdmin, Pw, "online", false, RootAdmin, false, false, false, false, true, false, 9, "Check", "~");
                Has(w.Rows("mgmt/Check", "~"), "Site", Root + "/", "9", "Full Control");
            }
        }

        [Fact]
        public void addUserToSharePointGroupAddsTheUserOrTellsWhyNot()
        {
            using (var w = new Work())
            {
                Adapter.addUserToSharePointGroup(Team, Admin, Pw, V, false, Members, Mary, 5, R, "~");
                Has(Rows(w), Team, Members, "SharePoint Group", "Success", Mary + " added to Group " + Members + " successfully.");
                Assert.Contains(Id(w, Mary), Group(w, Members));

                // Failures still write a row carrying the group name and an error message naming
                // the cause.
                Adapter.addUserToSharePointGroup(Team, Admin, Pw, V, false, Members, Nobody, 6, R, "~");
                Has(Rows(w), Members, "Failed", "Error message: The user does not exist or is not unique.");
                Adapter.addUserToSharePointGroup(Team, Admin, Pw, V, false, "No Such Group", Mary, 7, R, "~");
                Has(Rows(w), "No Such Group", "Failed", "Error message: SharePoint group not found");
                // The sp2010 version string also works on the legacy site collection, and the
                // member check uses the user's id there.
                Adapter.addUserToSharePointGroup(Legacy, Admin, Pw, "sp2010", false, "Legacy Site Members", Mary, 8, R, "~");
                Has(Rows(w), Legacy, "8", "Success");
                Assert.Contains(Site(w, Legacy).FindUser(Mary).Id, Group(w, "Legacy Site Members", Legacy));
            }
        }

        [Fact]
        public void removeUserFromSharePointGroupRemovesTheUserOrTellsWhyNot()
        {
            using (var w = new Work())
            {
                Adapter.removeUserFromSharePointGroup(Team, Admin, Pw, V, false, Members, John, 5, R, "~");
                Has(Rows(w), Team, Members, "Success", John + " removed from Group " + Members + " successfully.");
                // The members group starts with ids 7 and 8, so removing the John login leaves
                // only 8.
                Assert.Equal(new[] { 8 }, Group(w, Members));

                // A user missing from the group still counts as Success with an explanatory
                // message, while the log records the failed lookup.
                Adapter.removeUserFromSharePointGroup(Team, Admin, Pw, V, false, Members, Bob, 6, R, "~");
                Has(Rows(w), Members, "Success", "Message : User not available in the SharePoint group");
                Assert.Contains("Can not find the user.", w.Log());
                Adapter.removeUserFromSharePointGroup(Team, Admin, Pw, V, false, "No Such Group", Bob, 7, R, "~");
                Has(Rows(w), "No Such Group", "Failed", "Error message: SharePoint Group not available");
            }
        }

        [Fact]
        public void copyAndMoveSharePointGroupUsersFillAndEmptyTheGroups()
        {
            using (var w = new Work())
            {
                // The comma-separated user list is handled user by user, so Nobody fails while
                // Alice is added, and both outcomes are named in one details cell.
                Adapter.copySharePointGroupUsers(Team, Legacy, Admin, Pw, V, false, Members, "Legacy Site Visitors", Alice + "," + Nobody, false, 5, R, "~");
                Has(Rows(w), Legacy, "Legacy Site Visitors", "Success", "Users are copied from " + Members + " to Legacy Site Visitors. Successfully copied the follwing users: "
                    + Alice + ",  Failed for the follwing users: " + Nobody + ",");
                Assert.Equal(new[] { Site(w, Legacy).FindUser(Alice).Id }, Group(w, "Legacy Site Visitors", Legacy));

                // Moving both members of the group, ids 7 and 8, with the last flag set leaves the
                // source group empty.
                Adapter.moveSharePointGroupUsers(Team, Legacy, Admin, Pw, V, false, Members, "Legacy Site Visitors", John + "," + Alice, true, 6, R, "~");
                Has(Rows(w), Team, Members, "Success", "Users are moved from " + Members + ". Successfully copied the follwing users: " + John + ", " + Alice + ", ");
                Assert.Empty(Group(w, Members));
            }
        }

        [Fact]
        public void sharePointGroupUsersListsTheMembers()
        {
            using (var w = new Work())
            {
                // Members come back as JSON with the login's backslash escaped; a security group
                // member has an empty email and userType SecurityGroup.
                string json = Adapter.sharePointGroupUsers(Team, Admin, Pw, V, "Team Site Visitors", false);
                Assert.Contains("\"loginName\":\"CONTOSO\\\\bjones\",\"userId\":9,\"name\":\"Bob Jones\",\"email\":\"bjones@contoso.local\",\"userType\":\"User\"", json);
                Assert.Contains("\"userId\":10,\"name\":\"Domain Users\",\"email\":\"\",\"userType\":\"SecurityGroup\"", json);
                // An unknown group gives null rather than an empty list.
                Assert.Null(Adapter.sharePointGroupUsers(Team, Admin, Pw, V, "No Such Group", false));
            }
        }

        [Fact]
        public void createAndDeleteSharePointGroup()
        {
            using (var w = new Work())
            {
                // The four booleans map in order onto the four Allow and Accept flags of the
                // group, and the owner login is stored as OwnerId 8, as the tuple check confirms.
                Adapter.createSharePointGroup(Team, Admin, Pw, V, false, "Auditors", "Audit team", Alice, true, true, false, true, "audit@contoso.local", 5, R, "~");
                Has(Rows(w), Team, "Auditors", "SharePoint Group", "Success", "SharePoint group created successfully.  Group Owner : " + Alice);
                SiteGroup g = Site(w).Groups.Single(x => x.Title == "Auditors");
                Assert.Equal(("Audit team", 8, true, true, false, true, "audit@contoso.local"), (g.Description, g.OwnerId, g.AllowMembersEditMembership,
                    g.AllowRequestToJoinLeave, g.OnlyAllowMembersViewMembership, g.AutoAcceptRequestToJoinLeave, g.RequestToJoinLeaveEmailSetting));

                Adapter.deleteSharePointGroup(Team, Admin, Pw, V, false, "Auditors", 6, R, "~");
                Has(Rows(w), Team, "Auditors", "Success", "SharePoint group deleted successfully. Group Name : Auditors");
                Assert.DoesNotContain(Site(w).Groups, x => x.Title == "Auditors");
                // Deleting the same group a second time fails with a not-found message.
                Adapter.deleteSharePointGroup(Team, Admin, Pw, V, false, "Auditors", 7, R, "~");
                Has(Rows(w), "Auditors", "Failed", "Error message: Group not found!");
            }
        }

        [Fact]
        public void restoreInheritanceForwebRemovesTheSubsiteFromNonInheritingWebs()
        {
            using (var w = new Work())
            {
                // Only the Projects subsite has unique role assignments, so it is the single web
                // listed.
                Assert.Equal("[{\"id\":\"0a9f4bf8-3a97-56c3-a14a-b73026de4725\",\"siteCollectionUrl\":\"" + Team + "\",\"siteUrl\":\"" + Projects
                    + "\",\"siteName\":\"Projects\",\"isInherited\":false}]", Adapter.nonInheritingWebs(Team, Admin, Pw, V, false));
                Adapter.restoreInheritanceForweb(Projects, Admin, Pw, V, false, 5, R, "~");
                Has(Rows(w), Projects, "-", "Site", "Success", "Inheritance restored for " + Projects + " successfully.");
                Assert.False(Scopes(w)[1].HasUniqueRoleAssignments);
                Assert.Equal("[]", Adapter.nonInheritingWebs(Team, Admin, Pw, V, false));

                // Restoring inheritance on the site collection's root web fails, and id 9 keeps
                // Contribute there.
                Adapter.restoreInheritanceForweb(Team, Admin, Pw, V, false, 6, R, "~");
                Has(Rows(w), Team, "6", "Failed");
                Assert.Equal("Contribute", Roles(Scopes(w)[0], 9));

                // The new web is saved before the next adapter call so that call sees it, and its
                // listed URL is the root plus its server-relative URL.
                Site(w, Root).RootWeb.Webs.Add(new Web { Id = System.Guid.NewGuid(), Title = "Reports", ServerRelativeUrl = "/reports", HasUniqueRoleAssignments = true });
                w.World.Save();
                Assert.Contains("\"siteUrl\":\"" + Root + "/reports\"", Adapter.nonInheritingWebs(Root, Admin, Pw, "sp2010", false));
            }
        }

        [Fact]
        public void getPeoplePickerValuesFindsUsersAndGroupsOrUsersOnly()
        {
            using (var w = new Work())
            {
                // The sixth argument false includes SharePoint groups among the matches, while
                // true limits them to users.
                string all = Adapter.getPeoplePickerValues(Team, Admin, Pw, V, false, false, "Team Site", "People", "~");
                Assert.Contains("\"id\":5,\"displayName\":\"Team Site Members\"", all);
                Assert.Contains("\"principalType\":\"SharePointGroup\",\"siteUrl\":\"" + Team + "\",\"siteName\":\"Team Site\",\"isSharePointGroup\":true", all);
                Assert.DoesNotContain("SharePointGroup", Adapter.getPeoplePickerValues(Team, Admin, Pw, V, false, true, "Team Site", "People", "~"));

                string mary = Adapter.getPeoplePickerValues(Team, Admin, Pw, V, false, true, "Mary", "People", "~");
                Assert.Contains("\"id\":" + Id(w, Mary) + ",\"displayName\":\"Mary Lee\",\"loginName\":\"" + "CONTOSO\\\\mlee\"", mary);
                Assert.Contains("\"isSharePointGroup\":false", mary);
            }
        }

        [Fact]
        public void addSiteCollectionAdministratorMakesTheUserSiteAdmin()
        {
            using (var w = new Work())
            {
                Adapter.addSiteCollectionAdministrator(Team, Admin, Pw, V, "SP2013APP", false, false, Bob, false, 5, R, "~");
                Has(Rows(w), Team, Bob, "Site Collection", "Success", "Added to Site Collection Administrators.");
                Assert.True(Site(w).FindUser(Bob).IsSiteAdmin);

                // An unknown login fails, and no user record is created for it in the site
                // collection.
                Adapter.addSiteCollectionAdministrator(Team, Admin, Pw, V, "SP2013APP", false, false, Nobody, false, 6, R, "~");
                Has(Rows(w), Team, Nobody, "Failed");
                Assert.Null(Site(w).FindUser(Nobody));
            }
        }

        [Fact]
        public void enableAuditingOnlineSetsTheFlagsAndTrimming()
        {
            using (var w = new Work())
            {
                // The events arrive as one comma-separated string and the retention as text, and
                // the site must end with the combined audit flags, trimming on and retention 45.
                Adapter.enableAuditing(Marketing, "admin@contoso.onmicrosoft.com", Pw, "online", "", false, false, "View,Delete,Update", "45", true, 5, R, "~");
                Has(Rows(w), Marketing, "-", "Site Collection", "Success", "Audit Settings changed successfully.");
                SiteCollection s = Site(w, Marketing);
                Assert.Equal((4 | 64 | 8 | 16, true, 45), (s.AuditFlags, s.TrimAuditLog, s.AuditLogTrimmingRetention));

                // A failed login must leave the flags set by the previous call untouched.
                Adapter.enableAuditing(Marketing, "admin@contoso.onmicrosoft.com", "wrong", "online", "", false, false, "View", "45", true, 6, R, "~");
                Has(Rows(w), Marketing, "Failed", "The remote server returned an error: (401) Unauthorized.");
                Assert.Equal(4 | 64 | 8 | 16, Site(w, Marketing).AuditFlags);
            }
        }
    }
}
