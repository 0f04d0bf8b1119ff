/*
 * Builds permission-check rows for one principal across a web and, depending on the cascade flags,
 * its lists and uniquely permissioned items. Direct grants are handed to the
 * checkDirectPermissionsForWeb, checkDirectPermissionsForList and
 * checkDirectPermissionsForListItems methods when isGivenDirectly is set. Grants through
 * SharePoint groups are found in two steps: first the principal's groups are collected, then each
 * group is matched against the role assignments of every web, list or item reached through the
 * callbacks given to permissionsWalk. All rows go into the caller's checkPermList, which is also
 * the return value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace SPMP
{
    public partial class SPManagerPlus : SPMP
    {
        /// <summary>
        /// Returns the same checkPermList it was given. On any exception the error is logged, and
        /// the list comes back holding whatever rows were added before the failure.
        /// </summary>
        public static List<SPMPCheckPermission> checkPermissionsHelper(ClientContext ctx, Web web, string version, Principal objUser, bool isSharePointGroup,
            bool isCascadeToSubsite, bool isCascadeToList, bool isCascadeToListItem, bool isGivenDirectly, bool isGivenByGroup, bool isTopSite, string serverUrl,
            List<SPMPCheckPermission> checkPermList, long operationId)
        {
            try
            {
                string webUrl = serverUrl + web.ServerRelativeUrl;
                List<Group> groups = new List<Group>();
                // Group membership and the root web title are fetched only when group grants are
                // wanted. Otherwise groups stays empty, so addGroupRows adds nothing, and the Site
                // row passes an empty site name so the unloaded title is never read.
                if (isGivenByGroup)
                {
                    groups = getUsersGroups(objUser.Id, ctx);
                    ctx.Load(ctx.Site, s => s.RootWeb.Title);
                    ctx.ExecuteQuery();
                }

                // Adds one row per group of the principal that has a role assignment on the
                // object. Each group costs one round trip, plus one more when it matches. For
                // example, 3 groups with 1 match on a web cost 4 round trips.
                void addGroupRows(RoleAssignmentCollection roleAssignments, string objectType, string objectUrl, string siteName, string objectTitle, bool isInherited)
                {
                    foreach (Group group in groups)
                    {
                        IEnumerable<RoleAssignment> groupRoleAssignments = ctx.LoadQuery(roleAssignments.Where(roleAssg => roleAssg.Member.Id == group.Id));
                        ctx.ExecuteQuery();
                        if (groupRoleAssignments.Any())
                        {
                            // Only the first assignment matching the group is read, and its
                            // bindings need their own load before getRoleDefinitionsAppended can
                            // join their names.
                            RoleDefinitionBindingCollection roleDefinitions = groupRoleAssignments.First().RoleDefinitionBindings;
                            ctx.Load(roleDefinitions);
                            ctx.ExecuteQuery();
                            SPMPCheckPermission checkPerm = new SPMPCheckPermission();
                            checkPerm.setobjectType(objectType);
                            checkPerm.setobjectUrl(objectUrl);
                            checkPerm.setOperationId(operationId);
                            checkPerm.setSiteUrl(webUrl);
                            checkPerm.setSiteName(siteName);
                            checkPerm.setobjectTitle(objectTitle);
                            checkPerm.setIsInherited(isInherited);
                            checkPerm.setgivenBy(group.Title);
                            checkPerm.setpermissions(getRoleDefinitionsAppended(roleDefinitions));
                            checkPermList.Add(checkPerm);
                        }
                    }
                }

                permissionsWalk(ctx, web, isCascadeToSubsite, isCascadeToList, isCascadeToListItem, isTopSite,
                    () =>
                    {
                        if (isGivenDirectly)
                            checkDirectPermissionsForWeb(ctx, web, version, objUser, isSharePointGroup, isTopSite, serverUrl, checkPermList, operationId);
                        addGroupRows(web.RoleAssignments, "Site", webUrl, isGivenByGroup ? ctx.Site.RootWeb.Title : "", web.Title, !web.HasUniqueRoleAssignments);
                    },
                    list =>
                    {
                        if (isGivenDirectly)
                            checkDirectPermissionsForList(ctx, list, web, serverUrl, objUser, isSharePointGroup, version, checkPermList, operationId);
                        // List rows use the list's default view URL as the object URL and the web
                        // title as the site name.
                        addGroupRows(list.RoleAssignments, "List", list.DefaultViewUrl, web.Title, list.Title, !list.HasUniqueRoleAssignments);
                    },
                    list =>
                    {
                        if (isGivenDirectly)
                            checkDirectPermissionsForListItems(ctx, list, web, serverUrl, objUser, isSharePointGroup, version, checkPermList, operationId);
                        // Items are queried only when there are groups to match. The Where keeps
                        // only items with unique role assignments, so every item row here is
                        // reported with isInherited false.
                        if (groups.Count != 0)
                        {
                            CamlQuery camlQuery = new CamlQuery();
                            camlQuery.ViewXml = "<View Scope='RecursiveAll' />";
                            IEnumerable<ListItem> items = ctx.LoadQuery(list.GetItems(camlQuery).Where(i => i.HasUniqueRoleAssignments == true)
                                .Include(i => i.DisplayName, i => i.HasUniqueRoleAssignments, i => i.ContentType, i => i.ParentList));
                            ctx.ExecuteQuery();
                            // Outside document libraries every item is a "List item". Inside one,
                            // a content type in the "Document Content Types" group marks a
                            // "Document" and any other group marks a "Folder". Item rows carry "-"
                            // as their URL.
                            foreach (ListItem item in items)
                                addGroupRows(item.RoleAssignments, item.ParentList.BaseType != BaseType.DocumentLibrary ? "List item"
                                    : item.ContentType.Group.Equals("Document Content Types") ? "Document" : "Folder",
                                    "-", web.Title, item.DisplayName, !item.HasUniqueRoleAssignments);
                        }
                    });
            }
            catch (Exception e)
            {
                log_mgmt("checkPermissionsHelper Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace);
            }
            return checkPermList;
        }
    }
}
