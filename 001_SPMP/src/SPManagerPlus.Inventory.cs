/*
 * Inventory readers for one site collection. Each public helper opens a ClientContext from the
 * credential, loads one kind of object, and appends one result object per object, member pair or
 * assignment to the caller's list. Most 2010 entry points share a private read method with their
 * newer counterpart through an is2010 flag, which drops properties from the retrieval lists and
 * fills the matching result fields with false or 0. Failures are logged, and rows appended before
 * a failure remain; only the site and web readers also report success as a bool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.Utilities;

namespace SPMP
{
    public partial class SPManagerPlus : SPMP
    {
        /// <summary>
        /// Returns true after appending one row for the site collection. It returns false if
        /// anything throws, and in that case nothing is appended.
        /// </summary>
        public static bool siteInformationHelper2010(string siteUrl, string contentDatabaseId, string webAppId, string farmId,
                CredentialSharePoint c, List<SPMPSite> results, bool isOnPremise, bool isServerSide)
        {
            try
            {
                ClientContext ctx = getClientContext(siteUrl, c.getUserName(), c.getPassword(), isServerSide, isOnPremise);
                List<SiteCountHelper> res = new List<SiteCountHelper>();
                siteCountHelper(ctx, res, isOnPremise, isServerSide);
                // siteCountHelper fills res, and totalCount reduces it to the single object whose
                // web, list and library counts are copied into the row.
                SiteCountHelper counts = totalCount(res);
                Site s = ctx.Site;
                // Owner, RootWeb and Usage come back in one round trip. Owner.Title passes through
                // toString, so a null title becomes an empty string.
                ctx.Load(s, st => st.Id, st => st.Owner, st => st.RootWeb, st => st.Usage);
                ctx.ExecuteQuery();
                results.Add(new SPMPSite()
                {
                    id = s.Id,
                    contentDatabaseId = contentDatabaseId,
                    webApplicationId = webAppId,
                    farmId = farmId,
                    owner = SPMPCommonFunctions.toString(s.Owner.Title),
                    title = s.RootWeb.Title,
                    createdDateAndTime = ConvertToMilliseconds(s.RootWeb.Created),
                    url = siteUrl,
                    storageSize = s.Usage.Storage,
                    websCount = counts.websCount,
                    listsCount = counts.listsCount,
                    documentLibrariesCount = counts.documentLibrariesCount,
                    isOnPremise = isOnPremise
                });
                return true;
            }
            catch (Exception e)
            {
                log("siteInformationHelper2010 Url " + siteUrl + " Exception : " + e);
                return false;
            }
        }

        /// <summary>
        /// Requests the full web retrieval set, including the property that the 2010 path leaves
        /// out.
        /// </summary>
        public static bool webInformationHelper(string url, string contentDatabaseId, string webAppId, string farmId, CredentialSharePoint c,
                List<SPMPWeb> results, bool includeSubWebs, bool isOnPremise, bool isServerSide)
        {
            return webInformationRead(url, contentDatabaseId, webAppId, farmId, c, results, includeSubWebs, isOnPremise, isServerSide, false);
        }

        /// <summary>
        /// Differs from webInformationHelper only by passing is2010 as true; the list, group and
        /// user wrappers below follow the same pattern.
        /// </summary>
        public static bool webInformationHelper2010(string url, string contentDatabaseId, string webAppId, string farmId, CredentialSharePoint c,
                List<SPMPWeb> results, bool includeSubWebs, bool isOnPremise, bool isServerSide)
        {
            return webInformationRead(url, contentDatabaseId, webAppId, farmId, c, results, includeSubWebs, isOnPremise, isServerSide, true);
        }

        /// <summary>
        /// With includeSubWebs the rows cover the webs returned by myAllWebs; otherwise only the
        /// context's web is covered. ctx.Web is loaded with the same retrievals in both cases, so
        /// the single ExecuteQuery fills it for the one-web path. The root web Id is loaded so
        /// webRows can tell the root apart. A failure inside webRows returns false but leaves the
        /// rows already appended.
        /// </summary>
        private static bool webInformationRead(string url, string contentDatabaseId, string webAppId, string farmId, CredentialSharePoint c,
                List<SPMPWeb> results, bool includeSubWebs, bool isOnPremise, bool isServerSide, bool is2010)
        {
            try
            {
                ClientContext ctx = getClientContext(url, c.getUserName(), c.getPassword(), isServerSide, isOnPremise);
                Site s = ctx.Site;
                ctx.Load(s, st => st.Id, st => st.RootWeb.Id);
                List<Web> webs = includeSubWebs ? s.myAllWebs(webRetrievals(is2010)) : new List<Web> { ctx.Web };
                ctx.Load(ctx.Web, webRetrievals(is2010));
                ctx.ExecuteQuery();
                webRows(s, webs, url, contentDatabaseId, webAppId, farmId, results, isOnPremise, is2010);
                return true;
            }
            catch (Exception e)
            {
                log((is2010 ? "webInformationHelper2010" : "webInformationHelper") + " Url " + url + " Exception : " + e);
                return false;
            }
        }

        /// <summary>
        /// Whole collections such as Webs, Lists, Fields, SiteGroups, SiteUsers and RecycleBin are
        /// loaded so webRows can count them on the client. EnableMinimalDownload is requested only
        /// when is2010 is false, and webRows reads it under the same condition, so the two must
        /// change together.
        /// </summary>
        private static Expression<Func<Web, object>>[] webRetrievals(bool is2010)
        {
            List<Expression<Func<Web, object>>> r = new List<Expression<Func<Web, object>>> {
                w => w.Id, w => w.Title, w => w.Created, w => w.LastItemModifiedDate, w => w.Description, w => w.Webs, w => w.Lists,
                w => w.Fields, w => w.SiteGroups, w => w.SiteUsers, w => w.RecycleBin, w => w.ParentWeb, w => w.CurrentUser,
                w => w.HasUniqueRoleAssignments, w => w.QuickLaunchEnabled, w => w.RecycleBinEnabled, w => w.SyndicationEnabled,
                w => w.UIVersionConfigurationEnabled, w => w.UIVersion, w => w.CustomMasterUrl, w => w.MasterUrl,
                w => w.ServerRelativeUrl, w => w.RootFolder, w => w.Language, w => w.Configuration };
            if (!is2010)
                r.Add(w => w.EnableMinimalDownload);
            return r.ToArray();
        }

        private static void webRows(Site s, IEnumerable<Web> webs, string url, string contentDatabaseId, string webAppId, string farmId,
                List<SPMPWeb> results, bool isOnPremise, bool is2010)
        {
            // Keeps the scheme, host and port of url and drops its path, so server-relative URLs
            // can be appended to it.
            string serverUrl = new Uri(url).GetLeftPart(UriPartial.Authority);
            foreach (Web w in webs)
            {
                // The root web has no parent, so its parent id is Guid.Empty and its parent title
                // and URL are null; ParentWeb is read only for other webs.
                bool isRoot = w.Id == s.RootWeb.Id;
                // listsCount and documentLibrariesCount both skip hidden lists and split the rest
                // by base type. For example, a web with a visible library, a visible task list and
                // a hidden list gives 1 and 1. The !is2010 && guard short-circuits, so a property
                // that was never requested is never read; reading an unrequested client object
                // property throws.
                results.Add(new SPMPWeb()
                {
                    siteId = w.Id,
                    siteCollectionId = s.Id,
                    contentDatabaseId = contentDatabaseId,
                    webApplicationId = webAppId,
                    farmId = farmId,
                    parentSiteId = isRoot ? Guid.Empty : w.ParentWeb.Id,
                    url = serverUrl + w.ServerRelativeUrl,
                    title = w.Title,
                    createdDateAndTime = ConvertToMilliseconds(w.Created),
                    lastItemModifiedDate = ConvertToMilliseconds(w.LastItemModifiedDate),
                    description = w.Description,
                    sitesCount = w.Webs.Count,
                    listsCount = w.Lists.Count(l => l.BaseType != BaseType.DocumentLibrary && !l.Hidden),
                    documentLibrariesCount = w.Lists.Count(l => l.BaseType == BaseType.DocumentLibrary && !l.Hidden),
                    fieldsCount = w.Fields.Count,
                    siteGroupsCount = w.SiteGroups.Count,
                    siteUsersCount = w.SiteUsers.Count,
                    recycleBinCount = w.RecycleBin.Count,
                    parentWeb = isRoot ? null : w.ParentWeb.Title,
                    parentWebUrl = isRoot ? null : serverUrl + w.ParentWeb.ServerRelativeUrl,
                    currentUserTitle = w.CurrentUser.Title,
                    currentUserId = w.CurrentUser.Id,
                    hasUniqueRoleAssignments = w.HasUniqueRoleAssignments,
                    isQuickLaunchEnabled = w.QuickLaunchEnabled,
                    isRecycleBinEnabled = w.RecycleBinEnabled,
                    isSyndicationEnabled = w.SyndicationEnabled,
                    enableMinimalDownload = !is2010 && w.EnableMinimalDownload,
                    isUiVerConfigEnabled = w.UIVersionConfigurationEnabled,
                    uiVersion = w.UIVersion,
                    customMasterUrl = w.CustomMasterUrl,
                    masterUrl = w.MasterUrl,
                    serverRelativeUrl = w.ServerRelativeUrl,
                    rootFolderUrl = w.RootFolder.ServerRelativeUrl,
                    languageLcid = (int)w.Language,
                    configurationId = w.Configuration,
                    isOnPremise = isOnPremise
                });
            }
        }

        /// <summary>
        /// With isDocumentLibrary true the rows cover document libraries; with false they cover
        /// every other visible list.
        /// </summary>
        public static void listInformationHelper(string url, string contentDatabaseId, string webAppId, string farmId, CredentialSharePoint c,
                List<SPMPList> results, bool isDocumentLibrary, bool isOnPremise, bool isServerSide)
        {
            listInformationRead(url, contentDatabaseId, webAppId, farmId, c, results, isDocumentLibrary, isOnPremise, isServerSide, false);
        }

        public static void listInformationHelper2010(string url, string contentDatabaseId, string webAppId, string farmId, CredentialSharePoint c,
                List<SPMPList> results, bool isDocumentLibrary, bool isOnPremise, bool isServerSide)
        {
            listInformationRead(url, contentDatabaseId, webAppId, farmId, c, results, isDocumentLibrary, isOnPremise, isServerSide, true);
        }

        /// <summary>
        /// One round trip per web loads its lists with the retrieval set. Only visible lists whose
        /// library status equals isDocumentLibrary are kept. An exception in any web ends the whole
        /// read, leaving the rows from earlier webs.
        /// </summary>
        private static void listInformationRead(string url, string contentDatabaseId, string webAppId, string farmId, CredentialSharePoint c,
                List<SPMPList> results, bool isDocumentLibrary, bool isOnPremise, bool isServerSide, bool is2010)
        {
            try
            {
                ClientContext ctx = getClientContext(url, c.getUserName(), c.getPassword(), isServerSide, isOnPremise);
                Site s = ctx.Site;
                ctx.Load(s, st => st.Id);
                // Only Id, Title and ServerRelativeUrl are loaded per web, the three values that
                // listRow copies from it.
                foreach (Web w in s.myAllWebs(w => w.Id, w => w.Title, w => w.ServerRelativeUrl))
                {
                    IEnumerable<List> lists = ctx.LoadQuery(w.Lists.Include(listRetrievals(is2010)));
                    ctx.ExecuteQuery();
                    foreach (List l in lists.Where(l => !l.Hidden && (l.BaseType == BaseType.DocumentLibrary) == isDocumentLibrary))
                        results.Add(listRow(l, w, s, url, contentDatabaseId, webAppId, farmId, isOnPremise, is2010));
                }
            }
            catch (Exception e)
            {
                log((is2010 ? "listInformationHelper2010" : "listInformationHelper") + " Url " + url + " Exception : " + e);
            }
        }

        /// <summary>
        /// The seven properties that are left out on 2010 are each guarded in listRow by the same
        /// flag, which then reports false or 0, so adding a property here means adding a matching
        /// guard there.
        /// </summary>
        private static Expression<Func<List, object>>[] listRetrievals(bool is2010)
        {
            List<Expression<Func<List, object>>> r = new List<Expression<Func<List, object>>> {
                l => l.Id, l => l.Title, l => l.BaseType, l => l.Created, l => l.LastItemDeletedDate, l => l.LastItemModifiedDate,
                l => l.ItemCount, l => l.Fields, l => l.Description, l => l.RootFolder, l => l.ImageUrl, l => l.DocumentTemplateUrl,
                l => l.HasUniqueRoleAssignments, l => l.Hidden, l => l.IsCatalog, l => l.EnableAttachments, l => l.EnableVersioning,
                l => l.EnableFolderCreation, l => l.EnableMinorVersions, l => l.EnableModeration };
            if (!is2010)
                r.AddRange(new Expression<Func<List, object>>[] { l => l.MajorWithMinorVersionsLimit, l => l.IrmEnabled, l => l.IrmExpire,
                    l => l.IrmReject, l => l.IsApplicationList, l => l.IsPrivate, l => l.IsSiteAssetsLibrary });
            return r.ToArray();
        }

        /// <summary>
        /// Both url and parentWebUrl combine the authority of url with a server-relative path.
        /// Fields is loaded as a whole collection, so fieldsCount is its client-side Count.
        /// </summary>
        private static SPMPList listRow(List l, Web w, Site s, string url, string contentDatabaseId, string webAppId, string farmId, bool isOnPremise, bool is2010)
        {
            string serverUrl = new Uri(url).GetLeftPart(UriPartial.Authority);
            return new SPMPList()
            {
                id = l.Id,
                parentWebId = w.Id,
                siteId = s.Id,
                contentDatabaseId = contentDatabaseId,
                webApplicationId = webAppId,
                farmId = farmId,
                title = l.Title,
                url = serverUrl + l.RootFolder.ServerRelativeUrl,
                baseType = l.BaseType.ToString(),
                created = ConvertToMilliseconds(l.Created),
                lastItemDeletedDate = ConvertToMilliseconds(l.LastItemDeletedDate),
                lastItemModifiedDate = ConvertToMilliseconds(l.LastItemModifiedDate),
                itemCount = l.ItemCount,
                fieldsCount = l.Fields.Count,
                majorWithMinorVersionsLimit = is2010 ? 0 : l.MajorWithMinorVersionsLimit,
                description = l.Description,
                rootFolderName = l.RootFolder.Name,
                parentWebTitle = w.Title,
                parentWebUrl = serverUrl + w.ServerRelativeUrl,
                imageUrl = l.ImageUrl,
                documentTemplateUrl = l.DocumentTemplateUrl,
                hasUniqueRoleAssignments = l.HasUniqueRoleAssignments,
                isHidden = l.Hidden,
                isIRMEnabled = !is2010 && l.IrmEnabled,
                isIRMExpire = !is2010 && l.IrmExpire,
                isIRMReject = !is2010 && l.IrmReject,
                isApplicationList = !is2010 && l.IsApplicationList,
                isCatalog = l.IsCatalog,
                isPrivate = !is2010 && l.IsPrivate,
                isSiteAssetsLibrary = !is2010 && l.IsSiteAssetsLibrary,
                isAttachmentsEnabled = l.EnableAttachments,
                isVersioningEnabled = l.EnableVersioning,
                isFolderCreationEnabled = l.EnableFolderCreation,
                isMinorVersionsEnabled = l.EnableMinorVersions,
                isListModerationEnabled = l.EnableModeration,
                isOnPremise = isOnPremise
            };
        }

        /// <summary>
        /// Reads the site groups of the site collection's root web; the 2010 wrapper changes only
        /// the property set.
        /// </summary>
        public static void groupInformationHelper(string url, string contentDatabaseId, string webAppId, string farmId, CredentialSharePoint c,
                List<SPMPGroup> results, bool isOnPremise, bool isServerSide)
        {
            groupInformationRead(url, contentDatabaseId, webAppId, farmId, c, results, isOnPremise, isServerSide, false);
        }

        public static void groupInformationHelper2010(string url, string contentDatabaseId, string webAppId, string farmId, CredentialSharePoint c,
                List<SPMPGroup> results, bool isOnPremise, bool isServerSide)
        {
            groupInformationRead(url, contentDatabaseId, webAppId, farmId, c, results, isOnPremise, isServerSide, true);
        }

        /// <summary>
        /// Site Id, root web fields and the groups all come back in one round trip. Every group
        /// yields one row tagged with the root web, whichever web url points to.
        /// </summary>
        private static void groupInformationRead(string url, string contentDatabaseId, string webAppId, string farmId, CredentialSharePoint c,
                List<SPMPGroup> results, bool isOnPremise, bool isServerSide, bool is2010)
        {
            try
            {
                ClientContext ctx = getClientContext(url, c.getUserName(), c.getPassword(), isServerSide, isOnPremise);
                Site s = ctx.Site;
                ctx.Load(s, st => st.Id);
                Web rootWeb = s.RootWeb;
                ctx.Load(rootWeb, w => w.Id, w => w.Title, w => w.ServerRelativeUrl);
                // Include loads only the properties named by groupRetrievals, so groupRow must not
                // read anything outside that list.
                IEnumerable<Group> groups = ctx.LoadQuery(rootWeb.SiteGroups.Include(groupRetrievals(is2010)));
                ctx.ExecuteQuery();
                foreach (Group g in groups)
                    results.Add(groupRow(g, rootWeb, s, url, contentDatabaseId, webAppId, farmId, isOnPremise, is2010));
            }
            catch (Exception e)
            {
                log((is2010 ? "groupInformationHelper2010" : "groupInformationHelper") + " Url " + url + " Exception : " + e);
            }
        }

        /// <summary>
        /// Users is loaded so groupRow can count members and join their login names. The three
        /// current-user capability flags are requested only when is2010 is false.
        /// </summary>
        private static Expression<Func<Group, object>>[] groupRetrievals(bool is2010)
        {
            List<Expression<Func<Group, object>>> r = new List<Expression<Func<Group, object>>> {
                g => g.Id, g => g.Description, g => g.IsHiddenInUI, g => g.LoginName, g => g.Title, g => g.OwnerTitle, g => g.Users,
                g => g.AllowMembersEditMembership, g => g.AllowRequestToJoinLeave, g => g.AutoAcceptRequestToJoinLeave,
                g => g.OnlyAllowMembersViewMembership };
            if (!is2010)
                r.AddRange(new Expression<Func<Group, object>>[] { g => g.CanCurrentUserEditMembership, g => g.CanCurrentUserManageGroup,
                    g => g.CanCurrentUserViewMembership });
            return r.ToArray();
        }

        /// <summary>
        /// groupMembers is a comma-joined list of member login names and usersCount is the number
        /// of members. A group with no users gives 0 and an empty string.
        /// </summary>
        private static SPMPGroup groupRow(Group d, Web rootWeb, Site s, string url, string contentDatabaseId, string webAppId, string farmId, bool isOnPremise, bool is2010)
        {
            return new SPMPGroup()
            {
                contentDatabaseId = contentDatabaseId,
                webApplicationId = webAppId,
                farmId = farmId,
                webTitle = rootWeb.Title,
                webUrl = new Uri(url).GetLeftPart(UriPartial.Authority) + rootWeb.ServerRelativeUrl,
                webId = rootWeb.Id,
                groupId = d.Id,
                siteId = s.Id,
                description = d.Description,
                isHiddenInUI = d.IsHiddenInUI,
                loginName = d.LoginName,
                title = d.Title,
                ownerTitle = d.OwnerTitle,
                usersCount = d.Users.Count,
                groupMembers = String.Join(",", d.Users.Select(u => u.LoginName)),
                canMembersEditMemberShip = d.AllowMembersEditMembership,
                doesRequestToJoinLeaveAllowed = d.AllowRequestToJoinLeave,
                isAutoAcceptOfRequestToJoinLeaveEnabled = d.AutoAcceptRequestToJoinLeave,
                canCurrentUserEditMemberShip = !is2010 && d.CanCurrentUserEditMembership,
                canCurrentUserManageGroup = !is2010 && d.CanCurrentUserManageGroup,
                canCurrentUserViewMemberShip = !is2010 && d.CanCurrentUserViewMembership,
                areMembersAloneAllowedToViewMembership = d.OnlyAllowMembersViewMembership,
                isOnPremise = isOnPremise
            };
        }

        public static void userInformationHelper(string url, string contentDatabaseId, string webAppId, string farmId, CredentialSharePoint c,
                List<SPMPUser> results, bool isOnPremise, bool isServerSide)
        {
            userInformationRead(url, contentDatabaseId, webAppId, farmId, c, results, isOnPremise, isServerSide, false);
        }

        public static void userInformationHelper2010(string url, string contentDatabaseId, string webAppId, string farmId, CredentialSharePoint c,
                List<SPMPUser> results, bool isOnPremise, bool isServerSide)
        {
            userInformationRead(url, contentDatabaseId, webAppId, farmId, c, results, isOnPremise, isServerSide, true);
        }

        /// <summary>
        /// The root web is fetched first because every row copies its Title, Id and URL. The 2010
        /// path requests fewer user properties and recovers groups and admin status with extra
        /// round trips per user: getUsersGroups costs one plus the group count, and IsUserSiteAdmin
        /// costs one. So 50 users and 10 groups cost 50 × 12 = 600 round trips. On newer servers
        /// both values come from the user query itself.
        /// </summary>
        private static void userInformationRead(string url, string contentDatabaseId, string webAppId, string farmId, CredentialSharePoint c,
                List<SPMPUser> results, bool isOnPremise, bool isServerSide, bool is2010)
        {
            try
            {
                ClientContext ctx = getClientContext(url, c.getUserName(), c.getPassword(), isServerSide, isOnPremise);
                Site s = ctx.Site;
                ctx.Load(s, st => st.Id);
                Web rootWeb = s.RootWeb;
                ctx.Load(rootWeb, w => w.Id, w => w.Title, w => w.ServerRelativeUrl);
                ctx.ExecuteQuery();
                // On 2010, IsHiddenInUI, IsSiteAdmin and Groups are not requested. The row then
                // takes the hidden flag from the !is2010 guard, and admin status and groups from
                // IsUserSiteAdmin and getUsersGroups.
                IEnumerable<User> users = is2010
                    ? s.mySiteUsers(u => u.Id, u => u.Email, u => u.LoginName, u => u.Title)
                    : s.mySiteUsers(u => u.Id, u => u.Email, u => u.IsHiddenInUI, u => u.IsSiteAdmin, u => u.LoginName, u => u.Title, u => u.Groups);
                foreach (User u in users)
                {
                    // groups holds group titles; both groupsCount and the comma-joined groups
                    // field are derived from it.
                    List<string> groups = (is2010 ? getUsersGroups(u.Id, ctx) : u.Groups.ToList()).Select(g => g.Title).ToList();
                    results.Add(new SPMPUser()
                    {
                        contentDatabaseId = contentDatabaseId,
                        webApplicationId = webAppId,
                        farmId = farmId,
                        webTitle = rootWeb.Title,
                        webId = rootWeb.Id,
                        webUrl = new Uri(url).GetLeftPart(UriPartial.Authority) + rootWeb.ServerRelativeUrl,
                        userId = u.Id,
                        siteId = s.Id,
                        email = u.Email,
                        isHiddenInUI = !is2010 && u.IsHiddenInUI,
                        isSiteAdmin = is2010 ? IsUserSiteAdmin(ctx, u.Id) : u.IsSiteAdmin,
                        loginName = u.LoginName,
                        title = u.Title,
                        groupsCount = groups.Count,
                        groups = String.Join(",", groups),
                        isOnPremise = isOnPremise
                    });
                }
            }
            catch (Exception e)
            {
                log((is2010 ? "userInformationHelper2010" : "userInformationHelper") + " Url " + url + " Exception : " + e);
            }
        }

        /// <summary>
        /// Emits one row per group and member pair from the root web's site groups, so a user in
        /// three groups gives three rows and an empty group gives none. All data arrives in one
        /// round trip, and the 2010 entry point calls this method unchanged.
        /// </summary>
        public static void userAndGroupInformationHelper(string url, string farmId, CredentialSharePoint c, List<SPMPUserAndGroup> results, bool isOnPremise, bool isServerSide)
        {
            try
            {
                ClientContext ctx = getClientContext(url, c.getUserName(), c.getPassword(), isServerSide, isOnPremise);
                Site s = ctx.Site;
                ctx.Load(s, st => st.Id);
                Web rootWeb = s.RootWeb;
                ctx.Load(rootWeb, w => w.Id, w => w.Title, w => w.ServerRelativeUrl);
                IEnumerable<Group> groups = ctx.LoadQuery(rootWeb.SiteGroups.Include(g => g.Id, g => g.Title, g => g.Users));
                ctx.ExecuteQuery();
                foreach (Group g in groups)
                    foreach (User u in g.Users)
                        results.Add(new SPMPUserAndGroup()
                        {
                            userId = u.Id,
                            webId = rootWeb.Id,
                            siteId = s.Id,
                            farmId = farmId,
                            webTitle = rootWeb.Title,
                            webUrl = new Uri(url).GetLeftPart(UriPartial.Authority) + rootWeb.ServerRelativeUrl,
                            userEmail = u.Email,
                            userloginName = u.LoginName,
                            userTitle = u.Title,
                            groupId = g.Id,
                            groupTitle = g.Title,
                            isOnPremise = isOnPremise
                        });
            }
            catch (Exception e)
            {
                log("userAndGroupInformationHelper Url " + url + " Exception : " + e);
            }
        }

        public static void userAndGroupInformationHelper2010(string url, string farmId, CredentialSharePoint c, List<SPMPUserAndGroup> results, bool isOnPremise, bool isServerSide)
        {
            userAndGroupInformationHelper(url, farmId, c, results, isOnPremise, isServerSide);
        }

        /// <summary>
        /// Lists the root web's role definitions in one round trip. The permissions field is the
        /// decimal bit mask produced by basePermissions.
        /// </summary>
        public static void siteRoleDefinitionsAndPermissionsHelper(string url, string contentDatabaseId, string webAppId, string farmId, CredentialSharePoint c,
                List<SPMPRoleDefinition> results, bool isOnPremise, bool isServerSide)
        {
            try
            {
                ClientContext ctx = getClientContext(url, c.getUserName(), c.getPassword(), isServerSide, isOnPremise);
                Site s = ctx.Site;
                ctx.Load(s, st => st.Id);
                // Definitions are taken from the root web, so the rows describe the site
                // collection whichever web url points to.
                RoleDefinitionCollection roles = s.RootWeb.RoleDefinitions;
                ctx.Load(roles);
                ctx.ExecuteQuery();
                foreach (RoleDefinition r in roles)
                    results.Add(new SPMPRoleDefinition()
                    {
                        id = r.Id,
                        siteId = s.Id,
                        contentDatabaseId = contentDatabaseId,
                        webApplicationId = webAppId,
                        farmId = farmId,
                        name = r.Name,
                        description = r.Description,
                        permissions = basePermissions(r.BasePermissions),
                        roleTypeKind = r.RoleTypeKind.ToString(),
                        hidden = r.Hidden,
                        order = r.Order,
                        isOnPremise = isOnPremise
                    });
            }
            catch (Exception e)
            {
                log("siteRoleDefinitionsAndPermissionsHelper Url " + url + " Exception : " + e);
            }
        }

        /// <summary>
        /// Without a start token every web is read. With a start token, only the webs named by
        /// ChangeWeb entries in the changes that getChangesFor returns for "RoleAssignment" are
        /// read, with duplicate web ids removed. Either way only webs with unique role assignments
        /// produce rows, one per assignment, so a web that inherits its permissions gives none even
        /// when it appears among the changes.
        /// </summary>
        public static void siteRoleAssignmentsAndMemberHelper(string url, string contentDatabaseId, string webAppId, string farmId, CredentialSharePoint c,
                List<SPMPRoleAssignment> results, bool isOnPremise, bool isServerSide, string startChangeToken, string endChangeToken)
        {
            try
            {
                ClientContext ctx = getClientContext(url, c.getUserName(), c.getPassword(), isServerSide, isOnPremise);
                Site s = ctx.Site;
                ctx.Load(s, st => st.Id);
                // The same four web properties are requested on both paths because the loop reads
                // Id, Title, ServerRelativeUrl and HasUniqueRoleAssignments.
                Expression<Func<Web, object>>[] retrievals = { w => w.Id, w => w.Title, w => w.ServerRelativeUrl, w => w.HasUniqueRoleAssignments };
                List<Web> webs;
                if (String.IsNullOrEmpty(startChangeToken))
                    webs = s.myAllWebs(retrievals);
                else
                {
                    // Loading the change collection takes its own round trip before the webs are
                    // fetched by id.
                    ChangeCollection changes = getChangesFor("RoleAssignment", ctx, s, url, startChangeToken, endChangeToken);
                    ctx.Load(changes);
                    ctx.ExecuteQuery();
                    webs = getWebByIDs(changes.OfType<ChangeWeb>().Select(t => t.WebId).Distinct().ToList(), ctx, retrievals);
                }
                // The filter runs on already loaded data, and each remaining web costs one
                // roleAssignmentsOf round trip.
                foreach (Web w in webs.Where(w => w.HasUniqueRoleAssignments))
                    foreach (RoleAssignment r in roleAssignmentsOf(ctx, w))
                        results.Add(new SPMPRoleAssignment()
                        {
                            webId = w.Id,
                            siteId = s.Id,
                            contentDatabaseId = contentDatabaseId,
                            webApplicationId = webAppId,
                            farmId = farmId,
                            webTitle = w.Title,
                            webUrl = new Uri(url).GetLeftPart(UriPartial.Authority) + w.ServerRelativeUrl,
                            memberId = r.Member.Id,
                            memberTitle = r.Member.Title,
                            memberLoginName = r.Member.LoginName,
                            memberPrincipalType = r.Member.PrincipalType.ToString(),
                            roleDefinitions = getRoleDefinitionsAppended(r.RoleDefinitionBindings),
                            isOnPremise = isOnPremise
                        });
            }
            catch (Exception e)
            {
                log("siteRoleAssignmentsAndMemberHelper Url " + url + " Exception : " + e);
            }
        }

        /// <summary>
        /// Loads each assignment's member and role bindings in one round trip, so callers can read
        /// r.Member and call getRoleDefinitionsAppended without further queries. On failure it
        /// returns an empty sequence, and the caller's loop then adds no rows for that object.
        /// </summary>
        public static IEnumerable<RoleAssignment> roleAssignmentsOf(ClientContext ctx, SecurableObject securable)
        {
            try
            {
                IEnumerable<RoleAssignment> roleAssignments = ctx.LoadQuery(securable.RoleAssignments.Include(r => r.Member, r => r.RoleDefinitionBindings));
                ctx.ExecuteQuery();
                return roleAssignments;
            }
            catch (Exception e)
            {
                log("roleAssignmentsOf Exception : " + e);
            }
            return Enumerable.Empty<RoleAssignment>();
        }

        /// <summary>
        /// For each web, one round trip loads its lists. Each visible list with unique role
        /// assignments then costs one more round trip through roleAssignmentsOf and gives one row
        /// per assignment.
        /// </summary>
        public static void listRoleAssignmentInformationHelper(string url, string farmId, CredentialSharePoint c, List<SPMPListRoleAssignment> results, bool isOnPremise, bool isServerSide)
        {
            try
            {
                ClientContext ctx = getClientContext(url, c.getUserName(), c.getPassword(), isServerSide, isOnPremise);
                Site s = ctx.Site;
                ctx.Load(s, st => st.Id);
                foreach (Web w in s.myAllWebs(w => w.Id))
                {
                    IEnumerable<List> lists = ctx.LoadQuery(w.Lists.Include(l => l.Id, l => l.Title, l => l.BaseType, l => l.Hidden, l => l.HasUniqueRoleAssignments));
                    ctx.ExecuteQuery();
                    foreach (List l in lists.Where(l => l.HasUniqueRoleAssignments && !l.Hidden))
                        foreach (RoleAssignment r in roleAssignmentsOf(ctx, l))
                            results.Add(new SPMPListRoleAssignment()
                            {
                                id = l.Id,
                                webId = w.Id,
                                siteId = s.Id,
                                farmId = farmId,
                                title = l.Title,
                                baseType = l.BaseType.ToString(),
                                userLoginName = r.Member.LoginName,
                                userTitle = r.Member.Title,
                                userPrincipalType = r.Member.PrincipalType.ToString(),
                                roledefinitions = getRoleDefinitionsAppended(r.RoleDefinitionBindings),
                                isOnPremise = isOnPremise
                            });
                }
            }
            catch (Exception e)
            {
                log("listRoleAssignmentInformationHelper Url " + url + " Exception : " + e);
            }
        }

        /// <summary>
        /// Reads every item of the context web's user information list. Fields are read by internal
        /// name through the null-tolerant converters, so a missing flag reads as false. Created and
        /// Modified are cast directly, so a null value there throws and ends the read, leaving the
        /// rows added so far.
        /// </summary>
        public static void siteUsersInformationHelper(string url, string contentDatabaseId, string webAppId, string farmId, CredentialSharePoint c,
                List<SiteUsersInformation> results, bool isOnPremise, bool isServerSide)
        {
            try
            {
                ClientContext ctx = getClientContext(url, c.getUserName(), c.getPassword(), isServerSide, isOnPremise);
                Site s = ctx.Site;
                Web web = ctx.Web;
                ctx.Load(s, st => st.Id);
                ctx.Load(web, w => w.Id, w => w.Title, w => w.ServerRelativeUrl);
                // CreateAllItemsQuery uses a recursive scope, so items inside folders are included
                // too.
                ListItemCollection items = web.SiteUserInfoList.GetItems(CamlQuery.CreateAllItemsQuery());
                ctx.Load(items);
                ctx.ExecuteQuery();
                foreach (ListItem i in items)
                    results.Add(new SiteUsersInformation()
                    {
                        userId = i.Id,
                        webId = web.Id,
                        siteId = s.Id,
                        contentDatabaseId = contentDatabaseId,
                        webApplicationId = webAppId,
                        farmId = farmId,
                        webTitle = web.Title,
                        webUrl = new Uri(url).GetLeftPart(UriPartial.Authority) + web.ServerRelativeUrl,
                        userName = SPMPCommonFunctions.toString(i["Title"]),
                        userAccount = SPMPCommonFunctions.toString(i["Name"]),
                        email = SPMPCommonFunctions.toString(i["EMail"]),
                        about = SPMPCommonFunctions.toString(i["Notes"]),
                        isSiteAdmin = SPMPCommonFunctions.toBoolean(i["IsSiteAdmin"]),
                        isActive = SPMPCommonFunctions.toBoolean(i["IsActive"]),
                        isDeleted = SPMPCommonFunctions.toBoolean(i["Deleted"]),
                        created = ConvertToMilliseconds((DateTime)i["Created"]),
                        lastModifiedDate = ConvertToMilliseconds((DateTime)i["Modified"]),
                        createdBy = userValue(i["Author"]),
                        modifiedBy = userValue(i["Editor"]),
                        guid = SPMPCommonFunctions.toGuid(i["GUID"]),
                        permissionMask = SPMPCommonFunctions.toString(i["PermMask"]),
                        absoluteUrl = SPMPCommonFunctions.toString(i["EncodedAbsUrl"]),
                        isOnPremise = isOnPremise
                    });
            }
            catch (Exception e)
            {
                log("siteUsersInformationHelper Url " + url + " Exception : " + e);
            }
        }

        /// <summary>
        /// Covers only users assigned directly on the context's web. Assignments whose member is
        /// not a user are skipped, so a user whose access comes only through a group yields no row.
        /// Each remaining user costs one round trip for GetUserEffectivePermissions.
        /// </summary>
        public static void userPermissions2013(string siteUrl, string contentDatabaseId, string webAppId, string farmId, CredentialSharePoint c,
                List<SPMPUserPermissions> results, bool isOnPremise, bool isServerSide)
        {
            try
            {
                ClientContext context = getClientContext(siteUrl, c.getUserName(), c.getPassword(), isServerSide, isOnPremise);
                Web web = context.Web;
                Site site = context.Site;
                context.Load(site, s => s.Id);
                context.Load(web, w => w.Id, w => w.Title, w => w.Url);
                // The site Id and the web's Id, Title and Url are fetched before the loop because
                // every row copies them.
                context.ExecuteQuery();
                foreach (RoleAssignment roleAssignment in roleAssignmentsOf(context, web).Where(r => r.Member.PrincipalType == PrincipalType.User))
                {
                    // Effective permissions cover everything the login has on the web, so the
                    // encoded mask can grant more than this one assignment does.
                    ClientResult<BasePermissions> permissions = web.GetUserEffectivePermissions(roleAssignment.Member.LoginName);
                    context.ExecuteQuery();
                    SPMPUserPermissions sps = new SPMPUserPermissions();
                    sps.setId(web.Id);
                    sps.setTitle(web.Title);
                    sps.setsiteId(site.Id);
                    sps.setContentDatabaseId(contentDatabaseId);
                    sps.setWebApplicationId(webAppId);
                    sps.setFarmId(farmId);
                    sps.setUserLoginName(roleAssignment.Member.LoginName);
                    sps.setUserTitle(roleAssignment.Member.Title);
                    sps.setUserPermissionEncoding(basePermissions(permissions.Value));
                    sps.setOnPremise(isOnPremise);
                    sps.setUrl(web.Url);
                    results.Add(sps);
                }
            }
            catch (Exception e)
            {
                log("userPermissions2013 Url " + siteUrl + "   Exception: " + e);
            }
        }
    }
}
