using System;
using System.Collections.Generic;
using Microsoft.SharePoint.Client;

namespace SPMP
{
    public partial class SPManagerPlus : SPMP
    {
        public static void movePermissionsHelper(ClientContext context, Web web, string version, Principal objUser1, bool isSharePointGroup1,
            bool isCascadeToSubsite, bool isCascadeToList, bool isCascadeToListItem, bool isTopSite, string serverUrl, List<ManagementActionResult> results, long operationId)
        {
            try
            {
                if (isTopSite || (isCascadeToSubsite && web.HasUniqueRoleAssignments))
                    movePermissionsForWeb(context, web, version, objUser1, isSharePointGroup1, isTopSite, serverUrl, results, operationId);
                if (isCascadeToList || isCascadeToListItem)
                {
                    IEnumerable<List> lists = context.LoadQuery(web.Lists.Include(l => l.Title, l => l.HasUniqueRoleAssignments));
                    context.ExecuteQuery();
                    foreach (List list in lists)
                    {
                        if (isCascadeToList && list.HasUniqueRoleAssignments)
                            movePermssionForList(context, list, web, serverUrl, objUser1, isSharePointGroup1, version, results, operationId);
                        if (isCascadeToListItem)
                            movePermssionForListItems(context, list, web, serverUrl, objUser1, isSharePointGroup1, version, results, operationId);
                    }
                }
            }
            catch (Exception e)
            {
                log_mgmt("movePermissionsHelper Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace);
            }
        }

        public static void moveGroupMembership(ClientContext context, Web web, string version, Principal objUser1, string serverUrl, List<ManagementActionResult> results, long operationId)
        {
            try
            {
                foreach (Group group in getUsersGroups(objUser1.Id, context))
                {
                    ManagementActionResult result = new ManagementActionResult();
                    try
                    {
                        result.setSiteUrl(serverUrl + web.ServerRelativeUrl);
                        result.setUserName(group.Title);
                        result.setobjectType("SharePoint Group");
                        result.setoperationId(operationId);
                        result.setOccured(getCurrentTime());
                        group.Users.Remove((User)objUser1);
                        group.Update();
                        context.ExecuteQuery();
                        result.setStatus("Success");
                        result.setDetails(objUser1.LoginName + " removed from Group " + group.Title + " successfully.");
                    }
                    catch (Exception ex)
                    {
                        result.setStatus("Failed");
                        result.setDetails("Error message: " + ex.Message);
                        log_mgmt("moveGroupMembership Exception \n Message : " + ex.Message + " \n Stacktrace : " + ex.StackTrace);
                    }
                    results.Add(result);
                }
            }
            catch (Exception e)
            {
                log_mgmt("moveGroupMembership Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace);
            }
        }
    }
}
