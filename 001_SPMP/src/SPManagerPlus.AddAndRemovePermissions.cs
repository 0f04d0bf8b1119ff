/*
 * Grants or removes SharePoint permission levels for one user or group across a site collection
 * through the client object model. addPermissions and removePermissions open a client context,
 * load the root web and site, resolve the principal, and hand the root web to their helper; if any
 * cascade flag is set they also hand it every web returned by myAllWebsExcludeSite. The three
 * addPermissionTo methods each turn a comma-separated string of permission level names into a role
 * definition binding and add a role assignment, appending one ManagementActionResult per object to
 * a list shared by the whole run. Failures are caught per object and recorded as "Failed" rows
 * rather than thrown, so the caller always gets back a report list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;
using System.Text;
using Microsoft.SharePoint.Client.UserProfiles;
using File = Microsoft.SharePoint.Client.File;
using System.Security;
using Microsoft.Online.SharePoint.TenantAdministration;
using System.IO;
using static SPMP.SPMP;

namespace SPMP
{
    public partial class SPManagerPlus : SPMP
    {
        /// <summary>
        /// Returns the shared List&lt;ManagementActionResult&gt; typed as Object. The root web goes
        /// to addPermissionsHelper with true and each subsite with false, all writing into the same
        /// result list.
        /// </summary>
        public static Object addPermissions(string siteUrl, string userName, string password, string version, Boolean isServerSide, string user,
              Boolean isSharePointGroup, string permissionLevels, Boolean isCascadeToSubsite, Boolean isCascadeToList, Boolean isCascadeToListItem, Int64 operationId)
        {

            List<ManagementActionResult> managementActionResult = new List<ManagementActionResult>();
            ManagementActionResult spmpResult = new ManagementActionResult();
            bool isOnPremise = true;
            try
            {
                isOnPremise = checkIsOnPremise(version);
                ClientContext context = getClientContext(siteUrl, userName, password, isServerSide, isOnPremise);
                Web web = context.Web;
                Site site = context.Site;
                context.Load(web);
                context.Load(site);
                // Web and site are loaded in one round trip before anything reads their properties
                // or enumerates subsites from the site.
                context.ExecuteQuery();
                // Keeps only scheme, host and port, dropping the path, so the helpers can prefix
                // it to each web's ServerRelativeUrl to rebuild an absolute URL. A relative or
                // malformed siteUrl throws here and lands in the catch below.
                String serverUrl = new Uri(siteUrl).GetLeftPart(UriPartial.Authority);
                Principal objUser = getObjUser(context, user, isSharePointGroup, version);
                addPermissionsHelper(context, web, version, objUser, isSharePointGroup, permissionLevels, isCascadeToSubsite, isCascadeToList, isCascadeToListItem, true,
                  serverUrl, managementActionResult, operationId);

                // With all three cascade flags false, only the root web is processed and subsites
                // are never queried.
                if (isCascadeToSubsite == true || isCascadeToList == true || isCascadeToListItem == true)
                {
                    List<Web> subsites = site.myAllWebsExcludeSite(w => w.Id, w => w.Title, w => w.ServerRelativeUrl, w => w.HasUniqueRoleAssignments);
                    // The subsite properties selected above are filled only by this ExecuteQuery,
                    // so the list must not be read before it.
                    context.ExecuteQuery();
                    foreach (Web subsite in subsites)
                    {
                        addPermissionsHelper(context, subsite, version, objUser, isSharePointGroup, permissionLevels, isCascadeToSubsite, isCascadeToList, isCascadeToListItem, false,
                 serverUrl, managementActionResult, operationId);
                    }
                }
                return managementActionResult;
            }
            catch (Exception e)
            {
                // Any failure up to or inside the subsite loop adds one "Site Collection" failure
                // row after whatever rows were already collected. The raw user string is recorded
                // because the principal may never have been resolved.
                spmpResult.setoperationId(operationId);
                spmpResult.setOccured(getCurrentTime());
                spmpResult.setSiteUrl(siteUrl);
                spmpResult.setUserName(user);
                spmpResult.setobjectType("Site Collection");
                spmpResult.setStatus("Failed");
                spmpResult.setDetails(e.Message);
                managementActionResult.Add(spmpResult);
                log_mgmt("addPermissions Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace);
                return managementActionResult;
            }
        }

        /// <summary>
        /// Assigns the permission levels to one web and records exactly one Site row, success or
        /// failure.
        /// </summary>
        public static void addPermissionToWeb(ClientContext context, Web web, string version, Principal objUser,
         bool isSharePointGroup, string permLevels, bool isTopSite, string serverUrl, List<ManagementActionResult> spmpResult, Int64 operationId)
        {
            ManagementActionResult result = new ManagementActionResult();
            StringBuilder detailsMsg = new StringBuilder();
            String siteUrl = serverUrl + web.ServerRelativeUrl;
            try
            {

                result.setoperationId(operationId);
                result.setOccured(getCurrentTime());
                result.setSiteUrl(siteUrl);
                result.setUserName(objUser.LoginName);
                result.setobjectType("Site");
                RoleDefinitionBindingCollection collRoleDefinitionBinding = new RoleDefinitionBindingCollection(context);
                log_mgmt("add to site" + siteUrl);
                // Names are split on commas without trimming, so "Read, Contribute" passes "
                // Contribute" with its leading space to GetByName; each name must match a role
                // definition exactly.
                string[] permissionLevels = permLevels.Split(',');
                for (int i = 0; i < permissionLevels.Length; i++)
                {
                    log_mgmt("adding permission level" + permissionLevels[i] + permissionLevels.Length);
                    // Role definitions are looked up on context.Web, the context's own web, not on
                    // the web parameter, even when a subsite is being processed.
                    collRoleDefinitionBinding.Add(context.Web.RoleDefinitions.GetByName(permissionLevels[i]));
                    // With "Read,Contribute" the details read "Read,Contribute, permissions
                    // assigned to <url> successfully.", trailing comma included.
                    detailsMsg.Append(permissionLevels[i] + ",");
                }
                web.RoleAssignments.Add(objUser, collRoleDefinitionBinding);
                // The GetByName lookups and the role assignment go to the server in this one
                // batch, so an unknown level name fails the whole assignment and no level is
                // added.
                context.ExecuteQuery();
                detailsMsg.Append(" permissions assigned to ");
                detailsMsg.Append(siteUrl);
                detailsMsg.Append(" successfully.");
                result.setStatus("Success");
                result.setDetails(detailsMsg.ToString());
                spmpResult.Add(result);
            }
            catch (Exception e)
            {
                // The exception is not rethrown, so the caller moves on to the next web or list.
                result.setStatus("Failed");
                result.setDetails(e.Message);
                spmpResult.Add(result);
                log_mgmt("addPermissions Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace);


            }
        }
        /// <summary>
        /// Same flow as addPermissionToWeb but on a list; the recorded URL is the parent web's, and
        /// the list is identified only by its Title in the details, so Title must already be
        /// loaded.
        /// </summary>
        public static void addPermissionToList(ClientContext context, List list, Web web, string serverUrl, Principal objUser,
         bool isSharePointGroup, string version, string permLevels, List<ManagementActionResult> spmpResult, Int64 operationId)
        {
            ManagementActionResult result = new ManagementActionResult();
            StringBuilder detailsMsg = new StringBuilder();
            String siteUrl = serverUrl + web.ServerRelativeUrl;
            try
            {
                result.setoperationId(operationId);
                result.setOccured(getCurrentTime());
                result.setSiteUrl(siteUrl);
                result.setUserName(objUser.LoginName);
                result.setobjectType("List");
                RoleDefinitionBindingCollection collRoleDefinitionBinding = new RoleDefinitionBindingCollection(context);
                log_mgmt("adding to List: " + list.Title);
                string[] permissionLevels = permLevels.Split(',');
                for (int i = 0; i < permissionLevels.Length; i++)
                {
                    log_mgmt("adding permission level" + permissionLevels[i] + permissionLevels.Length);
                    detailsMsg.Append(permissionLevels[i]);
                    detailsMsg.Append(",");
                    collRoleDefinitionBinding.Add(context.Web.RoleDefinitions.GetByName(permissionLevels[i]));
                }
                // The details text is built before the server call but only stored if ExecuteQuery
                // succeeds; on failure the exception message replaces it.
                detailsMsg.Append(" permissions assigned to List ");
                detailsMsg.Append(list.Title.ToString());
                detailsMsg.Append(" sucessfully.");
                list.RoleAssignments.Add(objUser, collRoleDefinitionBinding);
                context.ExecuteQuery();
                result.setStatus("Success");
                result.setDetails(detailsMsg.ToString());
                spmpResult.Add(result);
            }
            catch (Exception e)
            {
                result.setStatus("Failed");
                result.setDetails(e.Message);
                spmpResult.Add(result);
                log_mgmt("addPermissionTo List Exception: " + e.Message + "stack trace:" + e.StackTrace);

            }
        }
        /// <summary>
        /// Adds the permission levels to every item in the list that has unique role assignments,
        /// recording one row per item; items that inherit permissions are left untouched and get no
        /// row.
        /// </summary>
        public static void addPermissionToListItems(ClientContext context, List list, Web web, string serverUrl, Principal objUser,
         bool isSharePointGroup, string version, string permLevels, List<ManagementActionResult> spmpResult, Int64 operationId)
        {
            ManagementActionResult result = new ManagementActionResult();
            StringBuilder detailsMsg = new StringBuilder();
            String siteUrl = serverUrl + web.ServerRelativeUrl;
            try
            {
                CamlQuery camlQuery = new CamlQuery();
                // RecursiveAll returns items inside folders and the folders themselves, not just
                // the top level.
                camlQuery.ViewXml = "<View Scope='RecursiveAll' />";
                // The Include loads the ContentType and ParentList fields that the classification
                // below reads.
                IEnumerable<ListItem> items = context.LoadQuery(list.GetItems(camlQuery).Where(listItem =>
                listItem.HasUniqueRoleAssignments == true).Include(i => i.File, i => i.DisplayName, i => i.ContentType, i => i.ParentList));

                context.ExecuteQuery();
                // One binding collection is built for all items, with the level names resolved
                // against context.Web as in the other methods.
                RoleDefinitionBindingCollection collRoleDefinitionBinding = new RoleDefinitionBindingCollection(context);
                log_mgmt("adding to List: " + list.Title);
                string[] permissionLevels = permLevels.Split(',');
                for (int i = 0; i < permissionLevels.Length; i++)
                {
                    log_mgmt("adding permission level" + permissionLevels[i] + permissionLevels.Length);
                    detailsMsg.Append(permissionLevels[i]);
                    detailsMsg.Append(",");
                    collRoleDefinitionBinding.Add(context.Web.RoleDefinitions.GetByName(permissionLevels[i]));
                }
                // Each item gets its own try and its own ExecuteQuery, so one failed item is
                // recorded and the rest still run. An empty result set produces no rows at all.
                foreach (ListItem item in items)
                {
                    StringBuilder detailsItemMsg = new StringBuilder();
                    ManagementActionResult itemResult = new ManagementActionResult();
                    try
                    {
                        itemResult.setSiteUrl(siteUrl);
                        itemResult.setUserName(objUser.LoginName);
                        itemResult.setoperationId(operationId);
                        itemResult.setOccured(getCurrentTime());
                        // Items outside document libraries are labelled "List item"; inside a
                        // library the content type group decides.
                        if (item.ParentList.BaseType != BaseType.DocumentLibrary)
                        {
                            itemResult.setobjectType("List item");
                        }
                        else
                        {
                            // Only content types in the "Document Content Types" group count as
                            // Document; every other item in a library, whatever its type, is
                            // labelled Folder.
                            if (item.ContentType.Group.Equals("Document Content Types"))
                            {
                                itemResult.setobjectType("Document");
                            }
                            else
                            {
                                itemResult.setobjectType("Folder");
                            }
                        }
                        detailsItemMsg.Append(detailsMsg.ToString());
                        detailsItemMsg.Append(" permissions assigned to List ");
                        detailsItemMsg.Append(list.Title.ToString());
                        detailsItemMsg.Append(" sucessfully.");
                        item.RoleAssignments.Add(objUser, collRoleDefinitionBinding);
                        context.ExecuteQuery();
                        itemResult.setStatus("Success");
                        itemResult.setDetails(detailsItemMsg.ToString());
                        spmpResult.Add(itemResult);
                    }
                    catch (Exception e)
                    {
                        itemResult.setStatus("Failed");
                        itemResult.setDetails(e.Message);
                        spmpResult.Add(itemResult);
                        // This path writes through log rather than log_mgmt.
                        log("addPermissionTo ListItem Exception: " + e.Message + "stack trace:" + e.StackTrace);
                    }
                }
            }
            catch (Exception e)
            {

                // Reached when loading the items or resolving the level names fails; one "List
                // Item Collection" row is recorded with the context URL and no user name, and no
                // item is processed.
                result.setSiteUrl(context.Url);
                result.setOccured(getCurrentTime());
                result.setoperationId(operationId);
                result.setobjectType("List Item Collection");
                result.setStatus("Failed");
                result.setDetails("Failed to load items in List " + list.Title + " error: " + e.Message);
                spmpResult.Add(result);
                log("addPermissions ListItem Collection Exception: " + e.Message + " stack trace: " + e.StackTrace);
            }
        }
        /// <summary>
        /// Mirrors addPermissions, additionally passing isRemoveAllPerms to removePermissionsHelper
        /// for the root web and each subsite, with the same shared result list and the same single
        /// "Site Collection" failure row.
        /// </summary>
        public static Object removePermissions(string siteUrl, string userName, string password, string version, Boolean isServerSide, string user,
          Boolean isSharePointGroup, string permissionLevels, Boolean isCascadeToSubsite, Boolean isCascadeToList, Boolean isCascadeToListItem,
          Boolean isRemoveAllPerms, Int64 operationId)
        {

            List<ManagementActionResult> managementActionResult = new List<ManagementActionResult>();
            ManagementActionResult spmpResult = new ManagementActionResult();
            bool isOnPremise = true;

            try
            {
                isOnPremise = checkIsOnPremise(version);
                ClientContext context = getClientContext(siteUrl, userName, password, isServerSide, isOnPremise);
                Web web = context.Web;
                Site site = context.Site;
                context.Load(web);
                context.Load(site);
                context.ExecuteQuery();
                String serverUrl = new Uri(siteUrl).GetLeftPart(UriPartial.Authority);
                Principal objUser = getObjUser(context, user, isSharePointGroup, version);
                removePermissionsHelper(context, web, version, objUser, isSharePointGroup, permissionLevels, isCascadeToSubsite, isCascadeToList, isCascadeToListItem, true,
                  isRemoveAllPerms, serverUrl, managementActionResult, operationId);

                if (isCascadeToSubsite == true || isCascadeToList == true || isCascadeToListItem == true)
                {
                    List<Web> subsites = site.myAllWebsExcludeSite(w => w.Id, w => w.Title, w => w.ServerRelativeUrl, w => w.HasUniqueRoleAssignments);
                    context.ExecuteQuery();
                    foreach (Web subsite in subsites)
                    {
                        removePermissionsHelper(context, subsite, version, objUser, isSharePointGroup, permissionLevels, isCascadeToSubsite, isCascadeToList, isCascadeToListItem,
                         false, isRemoveAllPerms, serverUrl, managementActionResult, operationId);
                    }
                }
                // Logged only when the whole run, subsites included, finishes without an uncaught
                // exception.
                log_mgmt("Removing permissions finished");
                return managementActionResult;
            }
            catch (Exception e)
            {
                spmpResult.setoperationId(operationId);
                spmpResult.setOccured(getCurrentTime());
                spmpResult.setSiteUrl(siteUrl);
                spmpResult.setUserName(user);
                spmpResult.setobjectType("Site Collection");
                spmpResult.setStatus("Failed");
                spmpResult.setDetails(e.Message);
                managementActionResult.Add(spmpResult);
                log_mgmt("removePermissions Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace);
                return managementActionResult;
            }
        }
    }
}
