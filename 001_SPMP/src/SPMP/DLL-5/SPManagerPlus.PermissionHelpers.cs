using System;
using System.Collections.Generic;
using Microsoft.SharePoint.Client;

namespace SPMP
{
    public partial class SPManagerPlus : SPMP
    {
        public static void addPermissionsHelper(ClientContext context, Web web, string version, Principal objUser, bool isSharePointGroup, string permissionLevels,
            bool isCascadeToSubsite, bool isCascadeToList, bool isCascadeToListItem, bool isTopSite, string serverUrl, List<ManagementActionResult> results, long operationId)
        {
            try
            {
                if (isTopSite || (isCascadeToSubsite && web.HasUniqueRoleAssignments))
                    addPermissionToWeb(context, web, version, objUser, isSharePointGroup, permissionLevels, isTopSite, serverUrl, results, operationId);
                if (isCascadeToList || isCascadeToListItem)
                {
                    IEnumerable<List> lists = context.LoadQuery(web.Lists.Include(l => l.Title, l => l.HasUniqueRoleAssignments));
                    context.ExecuteQuery();
                    foreach (List list in lists)
                    {
                        if (isCascadeToList && list.HasUniqueRoleAssignments)
                            addPermissionToList(context, list, web, serverUrl, objUser, isSharePointGroup, version, permissionLevels, results, operationId);
                        if (isCascadeToListItem)
                            addPermissionToListItems(context, list, web, serverUrl, objUser, isSharePointGroup, version, permissionLevels, results, operationId);
                    }
                }
            }
            catch (Exception e)
            {
                log_mgmt("addPermissionsHelper Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace);
            }
        }

        public static void removePermissionsHelper(ClientContext context, Web web, string version, Principal objUser, bool isSharePointGroup, string permissionLevels,
            bool isCascadeToSubsite, bool isCascadeToList, bool isCascadeToListItem, bool isTopSite, bool isRemoveAllPerms, string serverUrl, List<ManagementActionResult> results, long operationId)
        {
            try
            {
                if (isTopSite || (isCascadeToSubsite && web.HasUniqueRoleAssignments))
                    removePermissionFromWeb(context, web, version, objUser, isSharePointGroup, permissionLevels, isRemoveAllPerms, isTopSite, serverUrl, results, operationId);
                if (isCascadeToList || isCascadeToListItem)
                {
                    IEnumerable<List> lists = context.LoadQuery(web.Lists.Include(l => l.Title, l => l.HasUniqueRoleAssignments));
                    context.ExecuteQuery();
                    foreach (List list in lists)
                    {
                        if (isCascadeToList && list.HasUniqueRoleAssignments)
                            removePermissionFromList(context, list, web, serverUrl, objUser, isSharePointGroup, version, permissionLevels, isRemoveAllPerms, results, operationId);
                        if (isCascadeToListItem)
                            removePermissionFromListItems(context, list, web, serverUrl, objUser, isSharePointGroup, version, permissionLevels, isRemoveAllPerms, results, operationId);
                    }
                }
            }
            catch (Exception e)
            {
                log_mgmt("removePermissionsHelper Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace);
            }
        }
    }
}
