/*
 * Small shared helpers for output and principal lookups, used across the partial class:
 * serialization and file output that forward to library code or the adapter, formatting of role
 * names, and per-user lookups against SharePoint. Each one logs a failure and returns a fallback
 * (null, an empty string, false or the groups found so far) instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using Microsoft.SharePoint.Client;
using SPMPAdapter;

namespace SPMP
{
    public partial class SPManagerPlus : SPMP
    {
        public static string jsonConverter(object obj)
        {
            try
            {
                return new JavaScriptSerializer().Serialize(obj);
            }
            catch (Exception e)
            {
                log("jsonConverter Exception : " + e);
            }
            return null;
        }

        public static bool fileWrite(object obj, string baseTableToFill, string columnSeparator)
        {
            return Adapter.fileWrite(obj, baseTableToFill, columnSeparator);
        }

        /// <summary>
        /// Joins the role names with commas, for example "Full Control,Edit". A collection that
        /// fails to enumerate yields an empty string.
        /// </summary>
        public static string getRoleDefinitionsAppended(RoleDefinitionBindingCollection roleDefinitions)
        {
            try
            {
                return String.Join(",", roleDefinitions.Select(r => r.Name));
            }
            catch (Exception e)
            {
                log_mgmt("getRoleDefinitionsAppended Exception : " + e);
            }
            return "";
        }

        /// <summary>
        /// Costs one round trip per call. Any failure, including an unknown user id, reads as not
        /// an admin.
        /// </summary>
        public static bool IsUserSiteAdmin(ClientContext ctx, int userId)
        {
            try
            {
                User user = ctx.Web.SiteUsers.GetById(userId);
                ctx.Load(user, u => u.IsSiteAdmin);
                ctx.ExecuteQuery();
                return user.IsSiteAdmin;
            }
            catch (Exception e)
            {
                log("IsUserSiteAdmin Exception : " + e);
            }
            return false;
        }

        /// <summary>
        /// Loads every site group and then each group's users, so N groups cost N+1 round trips. A
        /// user counts only when listed by Id in a group's Users collection. On failure the groups
        /// matched so far are returned.
        /// </summary>
        public static List<Group> getUsersGroups(int userId, ClientContext ctx)
        {
            List<Group> usersGroups = new List<Group>();
            try
            {
                GroupCollection groups = ctx.Web.SiteGroups;
                ctx.Load(groups);
                ctx.ExecuteQuery();
                foreach (Group group in groups)
                {
                    ctx.Load(group, g => g.Users);
                    ctx.ExecuteQuery();
                    if (group.Users.Any(u => u.Id == userId))
                        usersGroups.Add(group);
                }
            }
            catch (Exception e)
            {
                log("getUsersGroups Exception : " + e);
            }
            return usersGroups;
        }
    }
}
