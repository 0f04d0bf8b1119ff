/*
 * Removes permission levels that a user or group holds on a site, a list, or the
 * uniquely-permissioned items of a list, and copies one principal's directly granted levels on a
 * site or list to another principal, using the SharePoint client object model. Each worker method
 * queues changes on a shared ClientContext, sends them with ExecuteQuery and appends
 * ManagementActionResult entries to a list the caller owns. On failure a worker records "Failed"
 * with the exception message and does not rethrow. copyPermissions opens the context, resolves
 * both principals once, then runs copyPermissionsHelper on the top web and, when any cascade flag
 * is set, on each web from myAllWebsExcludeSite, and finally may call copyGroupMembership. Because
 * every result goes into one list, entries written before a failure stay ahead of the failure
 * entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using Microsoft.Online.SharePoint.TenantAdministration;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.UserProfiles;

namespace SPMP
{
    public partial class SPManagerPlus : SPMP
    {

        /// <summary>
        /// Removes levels that objUser holds directly on web. The web takes at least two round
        /// trips: one finds the matching assignments and a final one commits every queued removal.
        /// In the remove-all case, each matching assignment adds one more round trip to read its
        /// binding names. Whether the call succeeds or fails, one result is added to spmpResult.
        /// </summary>
        public static void removePermissionFromWeb(ClientContext context, Web web, string version, Principal objUser, bool isSharePointGroup, string permissionLevels, bool isRemoveAllPerms, bool isTopSite, string serverUrl, System.Collections.Generic.List<ManagementActionResult> spmpResult, long operationId)
        {

            ManagementActionResult result = new ManagementActionResult();
            System.Text.StringBuilder message = new System.Text.StringBuilder();
            string webUrl = serverUrl + web.ServerRelativeUrl;
            string RolesToRemove = "";
            try
            {
                result.setSiteUrl(webUrl);
                result.setUserName(objUser.LoginName);
                result.setobjectType("Site");
                result.setoperationId(operationId);

                result.setOccured(getCurrentTime());


                // Split does not trim, so "Read, Edit" looks up " Edit" with its leading space; an
                // empty string yields one empty name, and a null string throws inside the try and
                // gives Failed.
                string[] split = permissionLevels.Split(',');
                // The load is only queued; it goes to the server with the role-assignment query in
                // the next ExecuteQuery.
                context.Load(web);


                // Matching on Member.Id keeps only assignments bound to this principal itself;
                // levels the user receives through a group sit on the group's assignment and are
                // left alone. If nothing matches, the loop is skipped and the result is still
                // Success.
                IEnumerable<RoleAssignment> roleAssigments = context.LoadQuery(web.RoleAssignments.Where(roleAssg => roleAssg.Member.Id == objUser.Id));
                context.ExecuteQuery();
                foreach (RoleAssignment roleAssg in roleAssigments)
                {
                    if (isRemoveAllPerms)
                    {
                        log_mgmt("removing all permissions");
                        // The assignment's bindings are loaded in their own round trip so their
                        // names can go into the message before RemoveAll clears them.
                        RoleDefinitionBindingCollection objRoleDefBindingcollection = new RoleDefinitionBindingCollection(context);
                        objRoleDefBindingcollection = roleAssg.RoleDefinitionBindings;
                        context.Load(objRoleDefBindingcollection);
                        context.ExecuteQuery();
                        RolesToRemove = getRoleDefinitionsAppended(objRoleDefBindingcollection);
                        roleAssg.RoleDefinitionBindings.RemoveAll();
                        message.Append(" All Permissions (");
                        message.Append(RolesToRemove);
                        message.Append(" ) ");
                    }
                    else
                    {
                        // Each name is resolved with GetByName on context.Web, the web the context
                        // was opened on, and the removal is only queued. An unknown name therefore
                        // surfaces at the final ExecuteQuery and fails the whole call.
                        for (int j = 0; j < split.Length; j++)
                        {
                            log_mgmt("removing permission level" + split[j] + split.Length);
                            roleAssg.RoleDefinitionBindings.Remove(context.Web.RoleDefinitions.GetByName(split[j]));
                            // For "Read,Contribute" the details become "Read,Contribute,
                            // permissions   removed from <url>  successfully.", keeping the
                            // trailing comma.
                            message.Append(split[j] + ",");
                        }
                        message.Append("  permissions ");
                    }
                    // Update only marks the assignment. Nothing reaches the server until the
                    // ExecuteQuery after the loop, so all changes for this web are sent in one
                    // batch.
                    roleAssg.Update();
                }
                web.Update();
                context.ExecuteQuery();

                message.Append("  removed from ");
                message.Append(webUrl);
                message.Append("  successfully.");
                result.setDetails(message.ToString());
                result.setStatus("Success");
                spmpResult.Add(result);

            }

            catch (Exception ex)
            {

                // Any failure is reduced to its message in the result; callers learn the outcome
                // only by inspecting spmpResult.
                result.setStatus("Failed");
                result.setDetails(ex.Message);
                spmpResult.Add(result);
                log("removePermissions Exception \n Message : " + ex.Message + " \n Stacktrace : " + ex.StackTrace);
            }

        }

        /// <summary>
        /// Applies the same removal as removePermissionFromWeb to the role assignments of list. The
        /// result's site URL is the parent web's URL, not the list's. The message reads list.Title
        /// before the commit, so an unloaded Title throws while the removals are still queued and
        /// nothing is sent.
        /// </summary>
        public static void removePermissionFromList(ClientContext context, List list, Web web, string serverUrl, Principal objUser, bool isSharePointGroup, string version, string permissionLevels, bool isRemoveAllPerms, System.Collections.Generic.List<ManagementActionResult> spmpResult, long operationId)
        { 
            ManagementActionResult result = new ManagementActionResult();
            System.Text.StringBuilder message = new System.Text.StringBuilder();
            string webUrl = serverUrl + web.ServerRelativeUrl;
            string RolesToRemove = "";

            try
            {
                result.setSiteUrl(webUrl);
                result.setUserName(objUser.LoginName);
                result.setobjectType("List");
                result.setoperationId(operationId);

                result.setOccured(getCurrentTime());

                string[] split = permissionLevels.Split(',');
             
                // Only assignments whose member id equals objUser.Id come back, so levels granted
                // through a group are not touched.
                IEnumerable<RoleAssignment> roleAssigments = context.LoadQuery(list.RoleAssignments.Where(roleAssg => roleAssg.Member.Id == objUser.Id));
                context.ExecuteQuery();
                foreach (RoleAssignment roleAssg in roleAssigments)
                {
                    if (isRemoveAllPerms)
                    {
                        log_mgmt("removing all permissions");
                        RoleDefinitionBindingCollection objRoleDefBindingcollection = new RoleDefinitionBindingCollection(context);
                        objRoleDefBindingcollection = roleAssg.RoleDefinitionBindings;
                        context.Load(objRoleDefBindingcollection);
                        context.ExecuteQuery();
                        RolesToRemove = getRoleDefinitionsAppended(objRoleDefBindingcollection);
                        roleAssg.RoleDefinitionBindings.RemoveAll();
                        message.Append(" All Permissions (");
                        message.Append(RolesToRemove);
                        message.Append(" ) ");




                    }
                    else
                    {
                        for (int j = 0; j < split.Length; j++)
                        {
                            log_mgmt("removing permission level" + split[j] + split.Length);
                            message.Append(split[j]);
                            message.Append(",");
                            // A list has no role-definition collection of its own, so names are
                            // resolved against context.Web's definitions.
                            roleAssg.RoleDefinitionBindings.Remove(context.Web.RoleDefinitions.GetByName(split[j]));
                        }
                        message.Append("  permissions ");
                    }
                    roleAssg.Update();

                }
                // The message is finished before the commit. If the commit then fails, the catch
                // replaces it with the exception message.
                message.Append("  removed from List ");
                message.Append(list.Title.ToString());
                message.Append(" sucessfully.");
                // context.Web.Update is queued with the assignment updates, and one ExecuteQuery
                // sends them together.
                context.Web.Update();
                context.ExecuteQuery();
                result.setStatus("Success");
                result.setDetails(message.ToString());
                spmpResult.Add(result);
            }

            catch (Exception ex)
            {

                result.setStatus("Failed");
                result.setDetails(ex.Message);
                spmpResult.Add(result);
                log_mgmt("removePermissionTo List Exception: " + ex.Message + "stack trace:" + ex.StackTrace);
            }
        }



        /// <summary>
        /// Removes objUser's levels from each item, document or folder in list whose role
        /// assignments are unique; items that inherit are not loaded. Unlike the web and list
        /// versions, each item has its own result and its own try, so a failing item is recorded
        /// and the loop continues. The outer result is written only when loading the items, or
        /// anything else outside the per-item try, fails.
        /// </summary>
        public static void removePermissionFromListItems(ClientContext context, List list, Web web, string serverUrl, Principal objUser, bool isSharePointGroup, string version, string permLevels, bool isRemoveAllPerms, System.Collections.Generic.List<ManagementActionResult> spmpResult, long operationId)
        {

            ManagementActionResult result = new ManagementActionResult();
            System.Text.StringBuilder message = new System.Text.StringBuilder();
            string webUrl = serverUrl + web.ServerRelativeUrl;
            string RolesToRemove = "";
            try
            {
                CamlQuery query = new CamlQuery();
                // RecursiveAll returns items inside folders, and the folders themselves, at every
                // depth. The view sets no RowLimit, so the whole list is requested in one query.
                query.ViewXml = "<View Scope='RecursiveAll' />";
                // The Where limits loaded items to those with HasUniqueRoleAssignments. Include
                // brings back ParentList and ContentType, which the object-type choice below
                // reads.
                IEnumerable<ListItem> collection = context.LoadQuery(
                                                   list.GetItems(query)
                                                   .Where(items => items.HasUniqueRoleAssignments == true)
                                                   .Include(
                                                            i => i.File,
                                                            i => i.DisplayName,
                                                            i => i.ContentType,
                                                            i => i.ParentList)
                                                   );
                context.ExecuteQuery();

                log_mgmt("removing to List: " + (list.Title));
                
                // The names are split once and reused for every item, with the same untrimmed
                // rules as in the web version.
                string[] split = permLevels.Split(',');
                
                foreach (ListItem item in collection)
                {

                    // A fresh message and result per item keep one item's details from leaking
                    // into the next.
                    System.Text.StringBuilder messageForList = new System.Text.StringBuilder();
                    ManagementActionResult innerObjResult = new ManagementActionResult();

                    try
                    {
                        innerObjResult.setSiteUrl(webUrl);
                        innerObjResult.setUserName(objUser.LoginName);
                        innerObjResult.setoperationId(operationId);

                        innerObjResult.setOccured(getCurrentTime());
                        // Items outside a document library are labelled "List item". In a document
                        // library, an item whose content type group is "Document Content Types"
                        // becomes "Document", and any other becomes "Folder".
                        if (item.ParentList.BaseType != BaseType.DocumentLibrary)
                        {
                            innerObjResult.setobjectType("List item");
                        }
                        else
                        {
                            if (item.ContentType.Group.Equals("Document Content Types"))
                            {
                                innerObjResult.setobjectType("Document");
                            }
                            else
                            {
                                innerObjResult.setobjectType("Folder");
                            }
                        }

                        // Each item costs two round trips: this query for its matching
                        // assignments, and the commit below.
                        IEnumerable<RoleAssignment> roleAssigments = context.LoadQuery(item.RoleAssignments.Where(roleAssg => roleAssg.Member.Id == objUser.Id));
                        context.ExecuteQuery();
                        foreach (RoleAssignment roleAssg in roleAssigments)
                        {
                            if (isRemoveAllPerms)
                            {
                                log_mgmt("removing all permissions");
                                RoleDefinitionBindingCollection objRoleDefBindingcollection = new RoleDefinitionBindingCollection(context);
                                objRoleDefBindingcollection = roleAssg.RoleDefinitionBindings;
                                context.Load(objRoleDefBindingcollection);
                                context.ExecuteQuery();
                                RolesToRemove = getRoleDefinitionsAppended(objRoleDefBindingcollection);
                                roleAssg.RoleDefinitionBindings.RemoveAll();
                                messageForList.Append(" All Permissions (");
                                messageForList.Append(RolesToRemove);
                                messageForList.Append(" ) ");




                            }
                            else
                            {
                                for (int j = 0; j < split.Length; j++)
                                {
                                    log("removing permission level" + split[j] + split.Length);
                                    messageForList.Append(split[j]);
                                    messageForList.Append(",");
                                    roleAssg.RoleDefinitionBindings.Remove(context.Web.RoleDefinitions.GetByName(split[j]));
                                }
                                messageForList.Append("  permissions ");
                            }
                            roleAssg.Update();

                        }
                        // The details name the list's Title, not the item, so entries for items of
                        // one list differ only in the levels listed.
                        messageForList.Append(" removed from ListItem ");
                        messageForList.Append(list.Title.ToString());
                        messageForList.Append(" sucessfully.");
                        
                        // Committing per item means a failure here affects only this item's queued
                        // removals.
                        context.Web.Update();
                        context.ExecuteQuery();

                        innerObjResult.setStatus("Success");
                        innerObjResult.setDetails(messageForList.ToString());
                        spmpResult.Add(innerObjResult);
                    }

                    catch (Exception ex)
                    {

                        // The failure is recorded against this item, and the foreach moves on to
                        // the next item.
                        innerObjResult.setStatus("Failed");
                        innerObjResult.setDetails(ex.Message);
                        spmpResult.Add(innerObjResult);
                        log("removePermissionTo ListItem Exception: " + ex.Message + "stack trace:" + ex.StackTrace);
                    }
                }
            }
            catch (Exception ex)
            {
                // This entry uses context.Url as its site URL and sets no user name, unlike the
                // per-item entries.
                result.setSiteUrl(context.Url);
                result.setoperationId(operationId);
                result.setOccured(getCurrentTime());
                result.setobjectType("List Item Collection");
                result.setStatus("Failed");
                result.setDetails("Failed to load items in List " + list.Title +" error: "+ex.Message);
                spmpResult.Add(result);
                log("removePermissions ListItem Collection Exception: " + ex.Message + " stack trace: " + ex.StackTrace);
            }
        }
       
        /// <summary>
        /// Copies the permissions user1 holds to user2, starting with the top web of the site
        /// collection. When any cascade flag is set, it also visits each web returned for the site.
        /// The cascade flags are passed on to copyPermissionsHelper unchanged. The return value is
        /// the result list typed as object, and it is returned on failure as well.
        /// </summary>
        public static object copyPermissions(string siteUrl, string userName, string password, string version,bool isServerSide, string user1, bool isSharePointGroup1, string user2, bool isSharePointGroup2, bool isCascadeToSubsite, bool isCascadeToList, bool isCascadeToListItem, bool isCopyGroupMems, long operationId)
        {

            log_mgmt("in copyPermissions");
            List<SPManagerPlus.ManagementActionResult> resultList = new List<SPManagerPlus.ManagementActionResult>();
            // The initial true is always overwritten by checkIsOnPremise before getClientContext
            // reads it.
            bool isOnPremise=true;
            try
            {
                isOnPremise=checkIsOnPremise(version);
                ClientContext context = getClientContext(siteUrl, userName, password, isServerSide,isOnPremise);
                Web topWeb = context.Web;
                Site site = context.Site;

                // The top web and site are loaded in one round trip before the principals are
                // looked up.
                context.Load(topWeb);
                context.Load(site);
                context.ExecuteQuery();

                string serverUrl = new Uri(siteUrl).GetLeftPart(UriPartial.Authority);
                // Both principals are resolved once and shared by every web; if either lookup
                // throws, the run ends in the outer catch.
                Principal objUser1 = getObjUser(context, user1, isSharePointGroup1, version);
                Principal objUser2 = getObjUser(context, user2, isSharePointGroup2, version);


               
                // The top web is always handled, with true passed in the position that
                // copyPermissionsForWeb calls isTopSite.
                copyPermissionsHelper(context, topWeb, version, objUser1, isSharePointGroup1, objUser2, isSharePointGroup2, isCascadeToSubsite, isCascadeToList, isCascadeToListItem, true, serverUrl, resultList, operationId);


                // Subwebs are visited if at least one flag is set, including when only lists or
                // items are to cascade.
                if (isCascadeToSubsite || isCascadeToList || isCascadeToListItem)
                {
                    // These four properties are requested for each web, and ExecuteQuery runs
                    // before the list is iterated.
                    List<Web> webCollection = site.myAllWebsExcludeSite(
                    w => w.Id,w => w.Title,w => w.ServerRelativeUrl,w => w.HasUniqueRoleAssignments);

                    context.ExecuteQuery();
                    foreach (Web web in webCollection)
                    {
                        log_mgmt("inside web collection: "); log(web.Title + "---" + web.HasUniqueRoleAssignments);

                        // Each subweb goes through the same helper with false in that flag
                        // position. If the helper throws, the loop stops and the outer catch adds
                        // its entry after the results already collected.
                        copyPermissionsHelper(context, web, version, objUser1, isSharePointGroup1, objUser2, isSharePointGroup2, isCascadeToSubsite, isCascadeToList, isCascadeToListItem, false, serverUrl, resultList, operationId);
                    }
                }

                if (isCopyGroupMems)
                {
                    // Group membership is copied only when both principals are users; if either is
                    // a SharePoint group, the flag has no effect.
                    if (!isSharePointGroup1 && !isSharePointGroup2)
                    {
                        copyGroupMembership(context,topWeb,  version,objUser1, objUser2,  serverUrl,  resultList,  operationId);
                    }
                }
                log_mgmt("copy permissions finished");
                return resultList;

            }
            catch (Exception ex)
            {
                // A failure such as an invalid siteUrl, a failed context or an unknown principal
                // adds one "Site Collection" entry, recorded against user2.
                resultList.Add(new ManagementActionResult { siteUrl = siteUrl, userName = user2, objectType = "Site Collection", operationId = operationId, occured = getCurrentTime(), status = "Failed", details = ex.Message });
                log_mgmt("copyPermissions Exception \n Message : " + ex.Message + " \n Stacktrace : " + ex.StackTrace);
                return resultList;
            }

          
        }


         

        /// <summary>
        /// Grants objUser2 on web the levels that objUser1 holds directly there. Only objUser1's
        /// first matching assignment is used. If objUser1 has no assignment, nothing is added and
        /// the result is still Success, with no levels named in the message.
        /// </summary>
        public static void copyPermissionsForWeb(ClientContext context, Web web, string version, Principal objUser1, bool isSharepointGroup1, Principal objUser2, bool isSharePointGroup2, bool isTopSite, String serverUrl, System.Collections.Generic.List<ManagementActionResult> managementActionResult, long operationId)
        {
            ManagementActionResult result = new ManagementActionResult();
            System.Text.StringBuilder message = new System.Text.StringBuilder();
            string webUrl = serverUrl + web.ServerRelativeUrl;
            string rolesAdded="";
            log_mgmt("copying permission for web:"+webUrl);
            try
            {
                result.setSiteUrl(webUrl);
                result.setUserName(objUser2.LoginName);
                result.setobjectType("Site");
                result.setoperationId(operationId);

                result.setOccured(getCurrentTime());
                log_mgmt("principals received");
                log_mgmt("id1:"+objUser1.Id+"  "+objUser1.LoginName);
                log_mgmt("id2: "+objUser2.Id+"  "+objUser2.LoginName);

                // Only assignments whose member is objUser1 itself are returned; levels objUser1
                // holds through groups are not copied.
                IEnumerable<RoleAssignment> roleAssigments = context.LoadQuery(web.RoleAssignments.Where(roleAssg => roleAssg.Member.Id == objUser1.Id));
                context.ExecuteQuery();
                log_mgmt("role assignments query executed");
                RoleDefinitionBindingCollection objRoleDefBindingcollection=new RoleDefinitionBindingCollection(context);
                log_mgmt("before loop");
                
                // ToList walks the results already fetched by the ExecuteQuery above, so counting
                // does not send the query again.
                if (roleAssigments.ToList().Count > 0)
                {
                   
                    // The source assignment's binding collection is passed straight to Add, giving
                    // objUser2 the same role definitions. The add and the load of that collection
                    // go to the server in one ExecuteQuery, after which the names can be read.
                    objRoleDefBindingcollection = roleAssigments.FirstOrDefault().RoleDefinitionBindings;
                    web.RoleAssignments.Add(objUser2, objRoleDefBindingcollection);
                    context.Load(objRoleDefBindingcollection);
                    log_mgmt("going to execute query");
                    context.ExecuteQuery();

                    rolesAdded = getRoleDefinitionsAppended(objRoleDefBindingcollection);
                    log_mgmt("permissions:"+rolesAdded);
                }
                log_mgmt("permissions added");
                // For rolesAdded "Read" and a source login "userA", the details are "Read
                // permissions copied from userA successfully."
                message.Append(rolesAdded);
                message.Append("  permissions copied from ");
                message.Append(objUser1.LoginName);
                message.Append(" successfully.");
                result.setStatus("Success");
                result.setDetails(message.ToString());
                managementActionResult.Add(result);

            }

            catch (Exception ex)
            {

                // The add happens in the same batch as the load, so a failure there leaves
                // objUser2 without the copied levels and the entry reads Failed.
                result.setStatus("Failed");
                result.setDetails(ex.Message);
                managementActionResult.Add(result);
                log_mgmt("copyPermissions ExceptionForWeb \n Message : " + ex.Message + " \n Stacktrace : " + ex.StackTrace);
            }

        }

        /// <summary>
        /// The list counterpart of copyPermissionsForWeb: objUser1's first direct assignment on
        /// list is copied for objUser2 on that list in one round trip. The message reads
        /// list.Title, which must already be loaded. As with the web version, a source with no
        /// assignment still gives Success.
        /// </summary>
        public static void copyPermssionForList(ClientContext context, List list, Web web, String serverUrl, Principal objUser1, bool isSharePointGroup1, Principal objUser2, bool isSharePointGroup2, string version, System.Collections.Generic.List<ManagementActionResult> managementActionResult, long operationId)
        {
            ManagementActionResult result = new ManagementActionResult();
            System.Text.StringBuilder message = new System.Text.StringBuilder();
            string webUrl = serverUrl + web.ServerRelativeUrl;
            string rolesAdded = "";


            log_mgmt("copying permission for List");
            try
            {
                result.setSiteUrl(webUrl);
                result.setUserName(objUser2.LoginName);
                result.setobjectType("List");
                result.setoperationId(operationId);

                result.setOccured(getCurrentTime());
                IEnumerable<RoleAssignment> roleAssigments = context.LoadQuery(list.RoleAssignments.Where(roleAssg => roleAssg.Member.Id == objUser1.Id));
                context.ExecuteQuery();
                RoleDefinitionBindingCollection objRoleDefBindingcollection = new RoleDefinitionBindingCollection(context);

                // An empty result skips the add, so rolesAdded stays empty and the message starts
                // with its fixed text.
                if (roleAssigments.ToList().Count > 0)
                {
                    // FirstOrDefault cannot return null here because the count check above
                    // guarantees at least one assignment.
                    objRoleDefBindingcollection = roleAssigments.FirstOrDefault().RoleDefinitionBindings;
                    list.RoleAssignments.Add(objUser2, objRoleDefBindingcollection);
                    context.Load(objRoleDefBindingcollection);
                    context.ExecuteQuery();
                    rolesAdded = getRoleDefinitionsAppended(objRoleDefBindingcollection);
                }
                // For rolesAdded "Edit", Title "Docs" and source "userA", the details are "Edit
                // permissions copied to List Docs from userA sucessfully."
                message.Append(rolesAdded);
                message.Append("  permissions copied to List ");
                message.Append(list.Title.ToString());
                message.Append(" from ");
                message.Append(objUser1.LoginName);
                message.Append(" sucessfully.");
                result.setStatus("Success");
                result.setDetails(message.ToString());
                managementActionResult.Add(result);

            }

            catch (Exception ex)
            {

                // Failures are recorded with the parent web's URL and objUser2's login, because
                // both were set on the result before the query ran.
                result.setStatus("Failed");
                result.setDetails(ex.Message);
                managementActionResult.Add(result);
                log_mgmt("copyPermissionsForList ExceptionForWeb \n Message : " + ex.Message + " \n Stacktrace : " + ex.StackTrace);
            }

        }
    }

}
