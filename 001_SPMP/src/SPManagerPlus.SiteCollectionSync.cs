/*
 * Fetches SharePoint data for one site collection, either as model lists for a named table or as
 * individual client objects. The sync entry point builds a CredentialSharePoint from the user name
 * and password. It then picks a helper from the requested table name and, for most tables, from
 * the compatibility string, and returns whatever list that helper filled. Separate methods connect
 * with SharePoint Online credentials to read a site collection id, build change queries bounded by
 * change tokens, and load webs, groups or users by id through a caller-supplied ClientContext.
 * Failures are logged and reported as null or as an error message rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Microsoft.SharePoint.Client;
using System.Security;
using Microsoft.SharePoint.Client.UserProfiles;
using Microsoft.Online.SharePoint.TenantAdministration;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Collections.ObjectModel;
using System.Web.Script.Serialization;

namespace SPMP
{
    public partial class SPManagerPlus : SPMP
    {
        /// <summary>
        /// Titles of three built-in document libraries, held in a public static list that any code
        /// in the process can read or change.
        /// </summary>
        public static List<string> DefaultDocLib = new List<string>()
        {
            "Site Collection Images",
            "Site Pages",
            "Style Library"
        };
        /// <summary>
        /// Process-wide static state, starting as "default" and with no runspace.
        /// </summary>
        static String authen = "default";
        static Runspace runspace = null;

        /// <summary>
        /// Returns a List of the model type matching baseTableToFill, or null for an unrecognised
        /// name or any exception. Callers cannot tell those two cases apart. When compatibility
        /// contains "15", the 2013-style helper runs; any other value, such as "14" or "16", runs
        /// the 2010 helper. A null compatibility throws inside the try, so it also yields null.
        /// </summary>
        public static object syncingSharePointDataSiteCollection(string userName, string password, string baseTableToFill, string siteUrl, string contentDatabaseId, string webAppId, string farmId, bool isServerSide,string compatibility)
        {
            try
            {
                log("Entered syncingSharePointDataSiteCollection to get " + baseTableToFill + " for sitecollection : " + siteUrl);
                // Fixed to true, so every helper reached from here is told the target is
                // on-premises.
                bool isOnPremise = true;

                CredentialSharePoint credentialSharePoint = new CredentialSharePoint();
                credentialSharePoint.setUserName(userName);
                credentialSharePoint.setPassword(password);
                // String.Equals is ordinal and case-sensitive, so "sites" or "Lists " match no
                // branch and fall through to the null return.
                if (baseTableToFill.Equals("SiteCollections"))
                {
                    List<SPMPSite> siteCollectionModelList = new List<SPMPSite>();
                    if (compatibility.Contains("15"))
                        siteInformationHelper(siteUrl, contentDatabaseId, webAppId, farmId, credentialSharePoint, siteCollectionModelList, isOnPremise, isServerSide);
                    else
                        siteInformationHelper2010(siteUrl, contentDatabaseId, webAppId, farmId, credentialSharePoint, siteCollectionModelList, isOnPremise, isServerSide);
                    return siteCollectionModelList;
                }
                else if (baseTableToFill.Equals("Sites"))
                {
                    List<SPMPWeb> webModelList = new List<SPMPWeb>();
                    if (compatibility.Contains("15"))
                        webInformationHelper(siteUrl, contentDatabaseId, webAppId, farmId, credentialSharePoint, webModelList, true, isOnPremise, isServerSide);
                    else
                        webInformationHelper2010(siteUrl, contentDatabaseId, webAppId, farmId, credentialSharePoint, webModelList, true, isOnPremise, isServerSide);
                    return webModelList;
                }
                else if (baseTableToFill.Equals("Lists"))
                {
                    List<SPMPList> listModelList = new List<SPMPList>();
                    // Lists and DocumentLibraries call the same helper and differ only in this
                    // boolean, false here and true in the DocumentLibraries branch.
                    if (compatibility.Contains("15"))
                        listInformationHelper(siteUrl, contentDatabaseId, webAppId, farmId, credentialSharePoint, listModelList, false, isOnPremise, isServerSide);
                    else
                        listInformationHelper2010(siteUrl, contentDatabaseId, webAppId, farmId, credentialSharePoint, listModelList, false, isOnPremise, isServerSide);
                    return listModelList;
                }
                else if (baseTableToFill.Equals("DocumentLibraries"))
                {
                    List<SPMPList> listModelList = new List<SPMPList>();
                    if (compatibility.Contains("15"))
                        listInformationHelper(siteUrl, contentDatabaseId, webAppId, farmId, credentialSharePoint, listModelList, true, isOnPremise, isServerSide);
                    else
                        listInformationHelper2010(siteUrl, contentDatabaseId, webAppId, farmId, credentialSharePoint, listModelList, true, isOnPremise, isServerSide);
                    return listModelList;
                }
                else if (baseTableToFill.Equals("Groups")||baseTableToFill.Equals("MgmtGroups"))
                {
                    List<SPMPGroup> groupModelList = new List<SPMPGroup>();
                    if (compatibility.Contains("15"))
                        groupInformationHelper(siteUrl, contentDatabaseId, webAppId, farmId, credentialSharePoint, groupModelList, isOnPremise, isServerSide);
                    else
                        groupInformationHelper2010(siteUrl, contentDatabaseId, webAppId, farmId, credentialSharePoint, groupModelList, isOnPremise, isServerSide);
                    return groupModelList;
                }
                else if (baseTableToFill.Equals("Users"))
                {
                    List<SPMPUser> userModelList = new List<SPMPUser>();
                    if (compatibility.Contains("15"))
                        userInformationHelper(siteUrl, contentDatabaseId, webAppId, farmId, credentialSharePoint, userModelList, isOnPremise, isServerSide);
                    else
                        userInformationHelper2010(siteUrl, contentDatabaseId, webAppId, farmId, credentialSharePoint, userModelList, isOnPremise, isServerSide);
                    return userModelList;
                }
                else if (baseTableToFill.Equals("Folders"))
                {
                    List<SPMPFolder> folderModelList = new List<SPMPFolder>();
                    // Folders have no compatibility branch, so one helper serves every version.
                    // RoleDefinitions, RoleAssignments and ListRoleAssignments work the same way.
                    folderInformationHelper(siteUrl, contentDatabaseId, webAppId, farmId, credentialSharePoint, folderModelList, isOnPremise, isServerSide);
                    return folderModelList;
                }
                else if (baseTableToFill.Equals("Files"))
                {
                    List<SPMPFile> fileModelList = new List<SPMPFile>();
                    if(compatibility.Contains("15"))
                        fileInformationHelper(siteUrl, contentDatabaseId, webAppId, farmId, credentialSharePoint, fileModelList, isOnPremise, isServerSide);
                    else
                    fileInformationHelper2010(siteUrl, contentDatabaseId, webAppId, farmId, credentialSharePoint, fileModelList, isOnPremise, isServerSide);
                    return fileModelList;
                }
                else if (baseTableToFill.Equals("RoleDefinitions"))
                {
                    List<SPMPRoleDefinition> roleDefinitionModelList = new List<SPMPRoleDefinition>();
                    siteRoleDefinitionsAndPermissionsHelper(siteUrl, contentDatabaseId, webAppId, farmId, credentialSharePoint, roleDefinitionModelList,  isOnPremise, isServerSide);
                    return roleDefinitionModelList;
                }
                else if (baseTableToFill.Equals("RoleAssignments"))
                {
                    List<SPMPRoleAssignment> roleAssignmentModelList = new List<SPMPRoleAssignment>();
                    // The two trailing arguments are passed as null for a whole-site-collection
                    // sync.
                    siteRoleAssignmentsAndMemberHelper(siteUrl, contentDatabaseId, webAppId, farmId,
                        credentialSharePoint, roleAssignmentModelList, isOnPremise, isServerSide,null,null); 
                    return roleAssignmentModelList;
                }
                else if (baseTableToFill.Equals("UserAndPermissions"))
                {
                    List<SPMPUserPermissions> userPermissionsList = new List<SPMPUserPermissions>();
                    if(compatibility.Contains("15"))
                        userPermissions2013(siteUrl, contentDatabaseId, webAppId, farmId,
                        credentialSharePoint, userPermissionsList, isOnPremise, isServerSide);
                    else
                        userPermissions2010(siteUrl, contentDatabaseId, webAppId, farmId,
                        credentialSharePoint, userPermissionsList, isOnPremise, isServerSide);
                    return userPermissionsList;
                }
                else if (baseTableToFill.Equals("ListRoleAssignments"))
                {
                    List<SPMPListRoleAssignment> listRoleAssignsList = new List<SPMPListRoleAssignment>();
                    listRoleAssignmentInformationHelper(siteUrl, farmId, credentialSharePoint, listRoleAssignsList,  isOnPremise, isServerSide);
                    return listRoleAssignsList;
                }
                else if (baseTableToFill.Equals("SPMPUserAndGroup"))
                {
                    List<SPMPUserAndGroup> userAndGroupList = new List<SPMPUserAndGroup>();
                    if (compatibility.Contains("15"))
                        userAndGroupInformationHelper(siteUrl, farmId, credentialSharePoint, userAndGroupList, isOnPremise, isServerSide);
                    else
                        userAndGroupInformationHelper2010(siteUrl, farmId, credentialSharePoint, userAndGroupList, isOnPremise, isServerSide);
                    return userAndGroupList;
                }
                // Reached only when no branch matched.
                return null;
            }
            catch (System.Exception e)
            {
                log("SPMPSiteCollectionConfiguration syncingSharePointDataOnline Exception  : " + e);
            }

            return null;
        }

        /// <summary>
        /// Returns "success:site_collection_id: " followed by the site GUID on success, or the bare
        /// exception message on failure. Callers therefore have to test the prefix to tell success
        /// from error. The using declaration disposes the context when the method returns, on
        /// either path.
        /// </summary>
        public static String addSiteCollectionOnline(String SiteCollectionUrl, String userName, String password)
        {
            try
            {
                using ClientContext context = new ClientContext(SiteCollectionUrl);
                // The plain-text password is converted to a SecureString because
                // SharePointOnlineCredentials takes the password in that form.
                SharePointOnlineCredentials scredentials = new SharePointOnlineCredentials(userName, stringToSecureString(password));
                context.Credentials = scredentials;
                Microsoft.SharePoint.Client.Site site = context.Site;
                context.Load(site);
                // This is the single server round trip; site.Id can only be read after it
                // completes.
                context.ExecuteQuery();
                    return "success:site_collection_id: " + site.Id;
            }
            catch (System.Exception e)
            {
                SPMP.log("testConnectionOnline Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace);
                return e.Message;
            }
        }

        /// <summary>
        /// Same connection as addSiteCollectionOnline, but returns only the GUID string on success
        /// and null on any failure.
        /// </summary>
        public static String getO365SiteCollectionId(String SiteCollectionUrl, String userName, String password)
        {
            try
            {
                using ClientContext context = new ClientContext(SiteCollectionUrl);
                SharePointOnlineCredentials scredentials = new SharePointOnlineCredentials(userName, stringToSecureString(password));
                context.Credentials = scredentials;
                Microsoft.SharePoint.Client.Site site = context.Site;
                context.Load(site);
                context.ExecuteQuery();
                return site.Id.ToString();
            }
            catch (System.Exception e)
            {
                SPMP.log("testConnectionOnline Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Builds a change query for one object type and returns the result of site.GetChanges.
        /// That collection is still unloaded: the caller must load it and execute the query on its
        /// own context before reading it. Any exception while building the query is logged and
        /// gives null.
        /// </summary>
        public static ChangeCollection getChangesFor(string obj, ClientContext ctx, Microsoft.SharePoint.Client.Site site, string siteUrl,
            string startChangeToken,string endChangeToken)
        {
            SPMP.log("Site Url " + siteUrl
                + " Obj " + obj
                + " Start Token " + startChangeToken
                + " End Token " + endChangeToken);
            try
            {
                // The constructor arguments start with every object type and change type switched
                // off, so only the flags set below take effect.
                ChangeQuery cq = new ChangeQuery(false, false);
                cq.Add = true;
                cq.Update = true;
                cq.DeleteObject = true;
                // For example, obj "List" yields a query for added, updated and deleted lists. Any
                // value not listed leaves every object type off.
                switch (obj)
                {
                    case "Web":
                        cq.Web = true;
                        break;
                    case "List":
                        cq.List = true;
                        break;
                    case "Group":
                        cq.Group = true;
                        break;
                    case "User":
                        cq.User = true;
                        break;
                    case "RoleAssignment":
                        // Role-assignment changes are tracked on webs, so the general add, update
                        // and delete flags are cleared. Only role assignments being added or
                        // removed are requested.
                        cq.Add = false; cq.Update = false; cq.DeleteObject = false; 
                        cq.Web = true; cq.RoleAssignmentAdd = true; cq.RoleAssignmentDelete = true;
                        break;
                    default:
                        break;
                }
                // The start token is always set, even when startChangeToken is null or empty.
                ChangeToken startToken = new ChangeToken();
                startToken.StringValue = startChangeToken;
                cq.ChangeTokenStart = startToken;

                // The end bound is applied only for a non-empty token; otherwise the query has no
                // upper limit.
                if (endChangeToken != null && !"".Equals(endChangeToken))
                {
                    // A new ChangeToken is created before the variable is reused, so the object
                    // already assigned to ChangeTokenStart keeps the start value.
                    startToken = new ChangeToken();
                    startToken.StringValue = endChangeToken;
                    cq.ChangeTokenEnd = startToken;
                }

                return site.GetChanges(cq);
            }
            catch (System.Exception e)
            {
                SPMP.log("SPMP.SPManagerPlus.getChangesFor Site Url " + siteUrl
                    + " Obj " + obj
                    + " Exception " + e);
            }
            return null;
        }

        /// <summary>
        /// Runs one ExecuteQuery per id, so 10 ids cost 10 round trips. The retrievals expressions
        /// limit which properties are loaded. An empty id list returns an empty list without
        /// contacting the server. If any request fails, the webs already loaded are discarded and
        /// null is returned.
        /// </summary>
        public static List<Web> getWebByIDs(List<Guid> guids, ClientContext ctx, params Expression<Func<Web, object>>[] retrievals)
        {
            List<Web> webs = new List<Web>();
            try
            {
                Microsoft.SharePoint.Client.Site site = ctx.Site;
                foreach (Guid id in guids)
                {
                    Web w = site.OpenWebById(id);
                    // Loading and executing inside the loop means each web is fully populated
                    // before the next id is opened.
                    ctx.Load(w, retrievals);
                    ctx.ExecuteQuery();
                    webs.Add(w);
                }
                return webs;
            }
            catch (System.Exception e)
            {
                SPMP.log("SPMP.getWebByIDs " + e);
            }
            return null;
        }

        /// <summary>
        /// Ids are resolved against the root web's SiteGroups, the collection of groups for the
        /// whole site collection. It behaves like getWebByIDs: one round trip per id, an empty list
        /// for no ids, and null, with earlier results dropped, when any request fails.
        /// </summary>
        public static List<Group> getGroupByIDs(List<int> ids, ClientContext ctx, params Expression<Func<Group, object>>[] retrievals)
        {
            List<Group> groups = new List<Group>();
            try
            {
                Microsoft.SharePoint.Client.Site site = ctx.Site;
                Microsoft.SharePoint.Client.Web web = site.RootWeb;
                foreach (int id in ids)
                {
                    Group g = web.SiteGroups.GetById(id);
                    ctx.Load(g, retrievals);
                    ctx.ExecuteQuery();
                    groups.Add(g);
                }
                return groups;
            }
            catch (System.Exception e)
            {
                SPMP.log("SPMP.getGroupByIDs " + e);
            }
            return null;
        }

        /// <summary>
        /// Ids are resolved against the root web's SiteUsers. It has the same per-id round trips,
        /// empty-input result and all-or-null failure behaviour as getGroupByIDs.
        /// </summary>
        public static List<User> getUserByIDs(List<int> ids, ClientContext ctx, params Expression<Func<User, object>>[] retrievals)
        {
            List<User> users = new List<User>();
            try
            {
                Microsoft.SharePoint.Client.Site site = ctx.Site;
                Microsoft.SharePoint.Client.Web web = site.RootWeb;
                foreach (int id in ids)
                {
                    User u = web.SiteUsers.GetById(id);
                    ctx.Load(u, retrievals);
                    ctx.ExecuteQuery();
                    users.Add(u);
                }
                return users;
            }
            catch (System.Exception e)
            {
                SPMP.log("SPMP.getUserByIDs " + e);
            }
            return null;
        }
    }
}
