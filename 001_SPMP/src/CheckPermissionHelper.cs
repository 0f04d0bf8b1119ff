/*
 * Reports which permissions one user or SharePoint group holds across a site collection, as a list
 * of SPMPCheckPermission rows with one row per checked object. checkPermissions opens a client
 * context, resolves the principal and runs checkPermissionsHelper on the top web. When any cascade
 * flag is set, it also runs checkPermissionsHelper on each web returned by myAllWebsExcludeSite.
 * The three checkDirectPermissions methods append rows for a web, a list, or the uniquely secured
 * items of a list. Each one filters role assignments by the principal's Id, batches its loads
 * before ExecuteQuery, and turns failures into rows whose permissions text starts with "Error!"
 * rather than throwing.
 */
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.UserProfiles;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SPMP;
using SP = Microsoft.SharePoint.Client;

namespace SPMP
{
    public partial class SPManagerPlus : SPMP
    {
        /// <summary>
        /// Returns the accumulated row list as object. Any exception before or during the per-web
        /// loop stops the walk and appends one "Site Collection" error row. Rows already collected
        /// in outputObjList are kept and returned with that error row.
        /// </summary>
        public static object checkPermissions(string siteUrl, string userName, string password, string version, bool isServerSide, string user, bool isSharePointGroup, bool isCascadeToSubsite, bool isCascadeToList, bool isCascadeToListItem, bool isGivenDirectly, bool isGivenByGroup, long operationId)
        {
            SPMP.log_mgmt("in checkPermissions");
            List<SPMPCheckPermission> outputObjList = new List<SPMPCheckPermission>();
            // Defaults to on-premise until checkIsOnPremise decides otherwise; the value is passed
            // to getClientContext to pick how to connect.
            bool isOnPremiseFlag = true;

            try
            {
                // Runs inside the try, so a failure here is reported as an error row instead of
                // escaping to the caller.
                isOnPremiseFlag = checkIsOnPremise(version);

                // The same context is shared by every later call, so all queries run against the
                // site collection in siteUrl.
                var ctx = getClientContext(siteUrl, userName, password, isServerSide, isOnPremiseFlag);
                var topWeb = ctx.Web;

                //Start -Load client object to be used later
                ctx.Load(topWeb,
                    w => w.Title,
                    w => w.ServerRelativeUrl,
                    w => w.HasUniqueRoleAssignments);
                // Loading the site here lets topSite serve later as the root for enumerating the
                // other webs.
                var topSite = ctx.Site;
                ctx.Load(topWeb);
                ctx.Load(topSite);
                //execute query for loading web, site object
                ctx.ExecuteQuery();
                string serverUrl = new Uri(siteUrl).GetLeftPart(UriPartial.Authority);
                //End -Load client object to be used later
                //get user Object from group or username
                var objUser = getObjUser(ctx, user, isSharePointGroup, version);


                // The top web is always checked, whatever the cascade flags say; true marks it as
                // the top site.
                outputObjList = checkPermissionsHelper(ctx, topWeb, version, objUser, isSharePointGroup, isCascadeToSubsite, isCascadeToList, isCascadeToListItem, isGivenDirectly, isGivenByGroup, true, serverUrl, outputObjList, operationId);
                // Webs below the top one are enumerated only when at least one cascade flag is
                // set. The flags are then passed on so that the helper can decide about lists and
                // items.
                if (isCascadeToSubsite || isCascadeToList || isCascadeToListItem)
                {


                    // Only the listed web properties are requested; ExecuteQuery on the next line
                    // must run before the collection can be enumerated.
                    var allWebs = topSite.myAllWebsExcludeSite(w => w.Id, w => w.Title, w => w.ServerRelativeUrl, w => w.HasUniqueRoleAssignments);
                    ctx.ExecuteQuery();

                    foreach (var web in allWebs)
                    {
                        SPMP.log_mgmt("calling check permission helper for " + web.ServerRelativeUrl);
                        outputObjList = checkPermissionsHelper(ctx, web, version, objUser, isSharePointGroup, isCascadeToSubsite, isCascadeToList, isCascadeToListItem, isGivenDirectly, isGivenByGroup, false, serverUrl, outputObjList, operationId);
                    }

                }
            }
            catch (Exception e)
            {
                // The error row uses siteUrl as both object and site URL, because no web was
                // resolved yet at the point of failure.
                outputObjList.Add(new SPMPCheckPermission { objectType = "Site Collection", objectUrl = siteUrl, operationId = operationId, siteUrl = siteUrl, siteName = "-", objectTitle = "-", givenBy = "-", permissions = "Error!  " + e.Message });
                SPMP.log_mgmt("checkPermissions Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace);
                return outputObjList;
            }

            SPMP.log_mgmt("Check permissions operation finished");
            return outputObjList;
        }

        /// <summary>
        /// Appends exactly one "Site" row for the web, whether it succeeds or fails, and returns
        /// the same list it was given. objUser must already have its Id loaded, because the filter
        /// reads it when the query is sent.
        /// </summary>
        public static List<SPMPCheckPermission> checkDirectPermissionsForWeb(ClientContext context, Web web, string version, Principal objUser, bool isSharepointGroup, bool isTopSite, string serverUrl, List<SPMPCheckPermission> checkPermList, long operationId)
        {
            SPMPCheckPermission checkPerm = new SPMPCheckPermission();
            string webUrl = serverUrl + web.ServerRelativeUrl;

            try
            {
                checkPerm.setobjectType("Site");
                checkPerm.setobjectUrl(webUrl);
               SPMP.log_mgmt("checking direct permission for web:" + webUrl);

                //Start - Load client objects to be used later

                var site = context.Site;
                string permissions = "";
                // The filter is evaluated on the server, so only assignments whose member is this
                // principal come back. An empty result means the principal has no direct
                // assignment here.
                var collRoleAssignmentsForWeb = context.LoadQuery(web.RoleAssignments.Where(roleAssg => roleAssg.Member.Id == objUser.Id));
                // This load and the assignment query are sent together in the single ExecuteQuery
                // below.
                context.Load(web,
                    w => w.Title,
                    w=> w.HasUniqueRoleAssignments,
                    w => w.Id);
                context.Load(site,
                    s => s.Id,
                    s => s.RootWeb.Title);
                
                //execute query for loading role assignments for web and site
                context.ExecuteQuery();
                SPMP.log_mgmt("role assignments query executed");
                //End - Load client objects to be used later

                checkPerm.setOperationId(operationId);
                // The web's own URL is recorded as the site URL, while the site name comes from
                // the site collection's root web.
                checkPerm.setSiteUrl(webUrl);
                checkPerm.setSiteName(site.RootWeb.Title);
                checkPerm.setobjectTitle(web.Title);
                // A web that does not break inheritance is marked as inherited.
                checkPerm.setIsInherited(!web.HasUniqueRoleAssignments);
                // When nothing matches, permissions stays the empty string and the row still
                // reports givenBy "directly".
                if (collRoleAssignmentsForWeb.ToList().Count != 0)
                {
                    // Only the first matching assignment is read; its bindings need a second round
                    // trip before they can be turned into text.
                    RoleDefinitionBindingCollection collRoleDefinitionsForWeb = collRoleAssignmentsForWeb.FirstOrDefault().RoleDefinitionBindings;
                    context.Load(collRoleDefinitionsForWeb);
                    context.ExecuteQuery();
                    // getRoleDefinitionsAppended turns the loaded bindings into the single
                    // permissions string stored on the row.
                    permissions = getRoleDefinitionsAppended(collRoleDefinitionsForWeb);
                }

                SPMP.log_mgmt("permissions : -- " + permissions);
                checkPerm.setgivenBy("directly");
                checkPerm.setpermissions(permissions);
                checkPermList.Add(checkPerm);
            }
            catch (Exception ex)
            {
                // The object type and URL set before the failure stay on the row, and the other
                // fields are filled with "-" placeholders.
                checkPerm.setOperationId(operationId);
                checkPerm.setSiteUrl("-");
                checkPerm.setSiteName("-");
                checkPerm.setobjectTitle("-");
                checkPerm.setgivenBy("directly");
                checkPerm.setIsInherited(false);
                checkPerm.setpermissions("Error!  " + ex.Message);
                SPMP.log_mgmt("checkDirectPermissionsForWeb ExceptionForWeb \n Message : " + ex.Message + " \n Stacktrace : " + ex.StackTrace);
                checkPermList.Add(checkPerm);
            }

            return checkPermList;
        }
        /// <summary>
        /// Appends one "List" row for the given list. The caller must have loaded the list's
        /// DefaultViewUrl, Title and HasUniqueRoleAssignments, since none of them is loaded here.
        /// </summary>
        public static List<SPMPCheckPermission> checkDirectPermissionsForList(ClientContext context, SP.List list, Web web, string serverUrl, Principal objUser, bool isSharePointGroup, string version, List<SPMPCheckPermission> checkPermList, long operationId)
        {
            SPMPCheckPermission checkPerm = new SPMPCheckPermission();
            // Used only as the row's site URL; the list URL itself is left as DefaultViewUrl,
            // without the server prefix.
            string webUrl = serverUrl + web.ServerRelativeUrl;

            try
            {
                checkPerm.setobjectType("List");
                checkPerm.setobjectUrl(list.DefaultViewUrl);
                SPMP.log_mgmt("checking direct permission for List:" + list.DefaultViewUrl);

                //Start - Load client objects to be used later
                var site = context.Site;
                string permissions = "";
                // This is the same member-Id filter as for webs, applied to the list's own role
                // assignments.
                var collRoleAssignmentsForList = context.LoadQuery(list.RoleAssignments.Where(roleAssg => roleAssg.Member.Id == objUser.Id));
                context.Load(web,
                    w => w.Title,
                    w => w.HasUniqueRoleAssignments,
                    w => w.Id);
                context.Load(site,
                    s => s.Id,
                    s => s.RootWeb.Title);

                //execute query for loading role assignments for web and site
                context.ExecuteQuery();
                SPMP.log_mgmt("role assignments query executed");
                //End - Load client objects to be used later

                checkPerm.setOperationId(operationId);
                checkPerm.setSiteUrl(webUrl);
                // Unlike the web check, the site name here is the containing web's title, not the
                // root web's.
                checkPerm.setSiteName(web.Title);
                checkPerm.setobjectTitle(list.Title);
                // Inheritance is taken from the list itself, not from the web.
                checkPerm.setIsInherited(!list.HasUniqueRoleAssignments);
                if (collRoleAssignmentsForList.ToList().Count != 0)
                {
                    // The first matching assignment's bindings are fetched in a second round trip
                    // only when there is a match.
                    RoleDefinitionBindingCollection collRoleDefinitionsForList = collRoleAssignmentsForList.FirstOrDefault().RoleDefinitionBindings;
                    context.Load(collRoleDefinitionsForList);
                    context.ExecuteQuery();
                    permissions = getRoleDefinitionsAppended(collRoleDefinitionsForList);
                }


                checkPerm.setgivenBy("directly");
                checkPerm.setpermissions(permissions);
                checkPermList.Add(checkPerm);
            }
            catch (Exception ex)
            {
                // This error row keeps the "List" type and the view URL that were set at the start
                // of the try.
                checkPerm.setOperationId(operationId);
                checkPerm.setSiteUrl("-");
                checkPerm.setSiteName("-");
                checkPerm.setobjectTitle("-");
                checkPerm.setgivenBy("directly");
                checkPerm.setIsInherited(false);
                checkPerm.setpermissions("Error!  " + ex.Message);
                SPMP.log_mgmt("checkDirectPermissionsForWeb ExceptionForWeb \n Message : " + ex.Message + " \n Stacktrace : " + ex.StackTrace);
                checkPermList.Add(checkPerm);
            }

            return checkPermList;
        }
        /// <summary>
        /// Appends one row per list item that has unique permissions, and nothing for items that
        /// inherit. A failure on one item adds an error row for it and moves on to the next item. A
        /// failure while loading the items adds a single "List Item Collection" row instead.
        /// </summary>
        public static List<SPMPCheckPermission> checkDirectPermissionsForListItems(ClientContext context, SP.List list, Web web, string serverUrl, Principal objUser, bool isSharePointGroup, string version, List<SPMPCheckPermission> checkPermList, long operationId)
        {
            SPMPCheckPermission checkPerm = new SPMPCheckPermission();
            string webUrl = serverUrl + web.ServerRelativeUrl;

            try
            {
                SPMP.log_mgmt("checking direct permission for ListItems in List:" + list.DefaultViewUrl);

                var site = context.Site;
                CamlQuery camlQuery = new CamlQuery();
                // RecursiveAll returns items inside folders as well as the folders themselves, so
                // nested content is checked too.
                camlQuery.ViewXml = "<View Scope='RecursiveAll' />";

                //get ListItems that have unique roleAssignments

                //Start - Load client objects to be used later
                var collListItems = context.LoadQuery(list.GetItems(camlQuery)
                                                                .Where(items => items.HasUniqueRoleAssignments == true)
                                                                .Include(i => i.File,
                                                                        i => i.DisplayName,
                                                                        i => i.HasUniqueRoleAssignments,
                                                                        i => i.ContentType,
                                                                        i => i.ParentList));
                //execute query for loading role collection - listItems
                context.ExecuteQuery();


                // Each item gets its own row object, so an error on one item cannot overwrite the
                // fields of another.
                foreach (var listItem in collListItems)
                {
                    var checkPermListItem = new SPMPCheckPermission();
                    try
                    {
                        // Items outside document libraries are "List item". Inside a library,
                        // content types in the "Document Content Types" group give "Document", and
                        // any other group gives "Folder".
                        if (!(listItem.ParentList.BaseType == BaseType.DocumentLibrary))
                        {
                            checkPermListItem.setobjectType("List item");
                        }
                        else
                        {
                            if (listItem.ContentType.Group.Equals("Document Content Types"))
                            {
                                checkPermListItem.setobjectType("Document");
                            }
                            else
                            {
                                checkPermListItem.setobjectType("Folder");
                            }

                        }

                        checkPermListItem.setOperationId(operationId);
                        // No URL is recorded for individual items; the row is identified by the
                        // item's display name and the web.
                        checkPermListItem.setobjectUrl("-");
                        checkPermListItem.setSiteUrl(webUrl);
                        checkPermListItem.setSiteName(web.Title);
                        checkPermListItem.setobjectTitle(listItem.DisplayName);
                        // Because only items with unique role assignments were loaded, this always
                        // records false.
                        checkPermListItem.setIsInherited(!listItem.HasUniqueRoleAssignments);


                        // The role-assignment query is batched with the web and site loads, so
                        // each item costs one round trip, plus one more when it has a match.
                        var collRoleAssignmentsListItem = context.LoadQuery(listItem.RoleAssignments.Where(roleAssg => roleAssg.Member.Id == objUser.Id));
                        context.Load(web,
                            w => w.Title,
                            w => w.HasUniqueRoleAssignments,
                            w => w.Id);
                        context.Load(site,
                            s => s.Id,
                            s => s.RootWeb.Title);

                        //execute query for loading role assignments for web, site and listItems
                        context.ExecuteQuery();
                        SPMP.log_mgmt("role assignments query executed");

                        // An item with no matching assignment gets an empty permissions string,
                        // even though it has unique permissions.
                        string permissions = "";

                        if (collRoleAssignmentsListItem.ToList().Count != 0)
                        {
                            RoleDefinitionBindingCollection collRoleDefinitionsForListItem = collRoleAssignmentsListItem.FirstOrDefault().RoleDefinitionBindings;

                            context.Load(collRoleDefinitionsForListItem);
                            context.ExecuteQuery();
                            permissions = getRoleDefinitionsAppended(collRoleDefinitionsForListItem);
                        }

                        checkPermListItem.setgivenBy("directly");
                        checkPermListItem.setpermissions(permissions);
                        checkPermList.Add(checkPermListItem);
                    }
                    catch (Exception ex)
                    {
                        // The per-item error row keeps only the fields set before the failure,
                        // such as its object type.
                        checkPermListItem.setgivenBy("directly");
                        checkPermListItem.setpermissions("Error! " + ex.Message);
                        SPMP.log_mgmt("checkDirectPermissionsForListItem ExceptionForWeb \n Message : " + ex.Message + " \n Stacktrace : " + ex.StackTrace);
                        checkPermList.Add(checkPermListItem);
                    }
                }
            }
            catch (Exception ex)
            {
                // The site URL falls back to the context URL, because the failure may happen
                // before any item was read.
                checkPerm.setOperationId(operationId);
                checkPerm.setSiteUrl(context.Url);
                checkPerm.setSiteName("-");
                checkPerm.setobjectTitle("-");
                checkPerm.setobjectType("List Item Collection");
                checkPerm.setgivenBy("directly");
                checkPerm.setIsInherited(false);
                checkPerm.setpermissions("Error!  " + ex.Message);
                SPMP.log_mgmt("checkDirectPermissionsForWeb ExceptionForWeb \n Message : " + ex.Message + " \n Stacktrace : " + ex.StackTrace);
                checkPermList.Add(checkPerm);
            }

            // The list passed in is returned with the new rows appended, so callers can keep
            // chaining it through the helpers.
            return checkPermList;
        }
    }
}
