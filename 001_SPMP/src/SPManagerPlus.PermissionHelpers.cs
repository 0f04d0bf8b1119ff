/*
 * Walks one web's permission scopes for add or remove operations. Depending on cascade flags, it
 * applies a caller's action to the web itself, to lists with unique permissions and to the items
 * of each list. permissionsWalk holds the traversal rules, and the two helpers pass closures that
 * capture the principal, permission levels, result list and operation id, so add and remove follow
 * the same rules. Only the given web is visited; subsites are not enumerated here. Exceptions go
 * to the management log and are swallowed, so results keeps whatever the callbacks had already
 * added.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint.Client;

namespace SPMP
{
    public partial class SPManagerPlus : SPMP
    {
        public static void permissionsWalk(ClientContext context, Web web, bool isCascadeToSubsite, bool isCascadeToList, bool isCascadeToListItem, bool isTopSite,
            Action forWeb, Action<List> forList, Action<List> forListItems)
        {
            try
            {
                // The top site is always handled. A subsite is handled only when cascading to
                // subsites and the web has its own role assignments. Because of short-circuiting,
                // HasUniqueRoleAssignments is read only when isTopSite is false and
                // isCascadeToSubsite is true, and in that case the caller must already have loaded
                // it.
                if (isTopSite || (isCascadeToSubsite && web.HasUniqueRoleAssignments))
                    forWeb();
                if (isCascadeToList || isCascadeToListItem)
                {
                    // LoadQuery with Include fetches only these three properties of every list, in
                    // one round trip.
                    IEnumerable<List> lists = context.LoadQuery(web.Lists.Include(l => l.Title, l => l.HasUniqueRoleAssignments, l => l.DefaultViewUrl));
                    context.ExecuteQuery();
                    foreach (List list in lists)
                    {
                        // Example: with list cascade on and item cascade off, forList runs only
                        // for lists with their own permissions. With item cascade on, forListItems
                        // runs for every list, whether or not the list inherits.
                        if (isCascadeToList && list.HasUniqueRoleAssignments)
                            forList(list);
                        if (isCascadeToListItem)
                            forListItems(list);
                    }
                }
            }
            catch (Exception e)
            {
                // An exception from any callback stops the walk, and the remaining lists are
                // skipped.
                log_mgmt("permissionsWalk Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace);
            }
        }

        public static void addPermissionsHelper(ClientContext context, Web web, string version, Principal objUser, bool isSharePointGroup, string permissionLevels,
            bool isCascadeToSubsite, bool isCascadeToList, bool isCascadeToListItem, bool isTopSite, string serverUrl, List<ManagementActionResult> results, long operationId)
        {
            try
            {
                // Each closure forwards the same principal, permission levels, serverUrl, results
                // and operationId; the list closures also pass the web that owns the list.
                permissionsWalk(context, web, isCascadeToSubsite, isCascadeToList, isCascadeToListItem, isTopSite,
                    () => addPermissionToWeb(context, web, version, objUser, isSharePointGroup, permissionLevels, isTopSite, serverUrl, results, operationId),
                    list => addPermissionToList(context, list, web, serverUrl, objUser, isSharePointGroup, version, permissionLevels, results, operationId),
                    list => addPermissionToListItems(context, list, web, serverUrl, objUser, isSharePointGroup, version, permissionLevels, results, operationId));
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
                // isRemoveAllPerms is passed to all three removal targets, so the web, lists and
                // list items follow the same rule.
                permissionsWalk(context, web, isCascadeToSubsite, isCascadeToList, isCascadeToListItem, isTopSite,
                    () => removePermissionFromWeb(context, web, version, objUser, isSharePointGroup, permissionLevels, isRemoveAllPerms, isTopSite, serverUrl, results, operationId),
                    list => removePermissionFromList(context, list, web, serverUrl, objUser, isSharePointGroup, version, permissionLevels, isRemoveAllPerms, results, operationId),
                    list => removePermissionFromListItems(context, list, web, serverUrl, objUser, isSharePointGroup, version, permissionLevels, isRemoveAllPerms, results, operationId));
            }
            catch (Exception e)
            {
                log_mgmt("removePermissionsHelper Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace);
            }
        }
    }
}
