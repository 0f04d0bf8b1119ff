/*
 * Management actions that carry one principal's access over to another. Permission copying passes
 * the cascade flags to permissionsWalk together with three callbacks that delegate to
 * copyPermissionsForWeb, copyPermssionForList and copyPermssionForListItems, all with the same
 * principals and results list. Group copying works directly on the SharePoint groups of the first
 * principal and records one ManagementActionResult per group.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint.Client;

namespace SPMP
{
    public partial class SPManagerPlus : SPMP
    {
        public static void copyPermissionsHelper(ClientContext context, Web web, string version, Principal objUser1, bool isSharePointGroup1, Principal objUser2, bool isSharePointGroup2,
            bool isCascadeToSubsite, bool isCascadeToList, bool isCascadeToListItem, bool isTopSite, string serverUrl, List<ManagementActionResult> results, long operationId)
        {
            try
            {
                permissionsWalk(context, web, isCascadeToSubsite, isCascadeToList, isCascadeToListItem, isTopSite,
                    () => copyPermissionsForWeb(context, web, version, objUser1, isSharePointGroup1, objUser2, isSharePointGroup2, isTopSite, serverUrl, results, operationId),
                    list => copyPermssionForList(context, list, web, serverUrl, objUser1, isSharePointGroup1, objUser2, isSharePointGroup2, version, results, operationId),
                    list => copyPermssionForListItems(context, list, web, serverUrl, objUser1, isSharePointGroup1, objUser2, isSharePointGroup2, version, results, operationId));
            }
            catch (Exception e)
            {
                log_mgmt("copyPermissionsHelper Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace);
            }
        }

        /// <summary>
        /// Adds objUser2 to every group objUser1 belongs to, or removes objUser1 from those groups
        /// when objUser2 is null. Each group is committed by its own ExecuteQuery, so a failing
        /// group is recorded as a Failed row and the loop goes on, while changes already made to
        /// earlier groups stay.
        /// </summary>
        public static void copyGroupMembership(ClientContext context, Web web, string version, Principal objUser1, Principal objUser2, string serverUrl, List<ManagementActionResult> results, long operationId)
        {
            try
            {
                foreach (Group group in getUsersGroups(objUser1.Id, context))
                {
                    ManagementActionResult result = new ManagementActionResult();
                    try
                    {
                        // Row fields are filled before the change, so a Failed row still names the
                        // site and the group.
                        result.setSiteUrl(serverUrl + web.ServerRelativeUrl);
                        result.setUserName(group.Title);
                        result.setobjectType("SharePoint Group");
                        result.setoperationId(operationId);
                        result.setOccured(getCurrentTime());
                        // Both principals are cast to User, so a principal of another kind throws
                        // here and that group's row reads Failed.
                        if (objUser2 != null)
                            group.Users.AddUser((User)objUser2);
                        else
                            group.Users.Remove((User)objUser1);
                        group.Update();
                        context.ExecuteQuery();
                        result.setStatus("Success");
                        result.setDetails(objUser2 != null ? objUser2.LoginName + " added to Group " + group.Title + " successfully."
                            : objUser1.LoginName + " removed from Group " + group.Title + " successfully.");
                    }
                    catch (Exception ex)
                    {
                        result.setStatus("Failed");
                        result.setDetails("Error message: " + ex.Message);
                        log_mgmt("copyGroupMembership Exception \n Message : " + ex.Message + " \n Stacktrace : " + ex.StackTrace);
                    }
                    results.Add(result);
                }
            }
            catch (Exception e)
            {
                log_mgmt("copyGroupMembership Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace);
            }
        }
    }
}
