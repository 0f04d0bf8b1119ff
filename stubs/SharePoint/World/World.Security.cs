// Stand-in for SharePoint's servers: the security part of the world (securable scopes, principals,
// effective permissions).
using System;
using System.Collections.Generic;
using System.Linq;

namespace SharePointWorld
{
    /// <summary>An object with role assignments that it holds itself or inherits: a web, a list or a list item.</summary>
    public interface ISecurable
    {
        bool HasUniqueRoleAssignments { get; set; }
        List<RoleAssignment> RoleAssignments { get; set; }
    }

    public partial class Web : ISecurable
    {
    }

    public partial class SPList : ISecurable
    {
    }

    public partial class ListItem : ISecurable
    {
    }

    public partial class ChangeEntry
    {
        /// <summary>The list item's UniqueId, for a change of an item.</summary>
        public Guid UniqueId { get; set; }
    }

    public partial class SiteCollection
    {
        /// <summary>Every web, list and list item of the site collection.</summary>
        public IEnumerable<ISecurable> AllScopes()
        {
            foreach (Web web in AllWebs())
            {
                yield return web;
                foreach (SPList list in web.Lists)
                {
                    yield return list;
                    foreach (ListItem item in list.Items) yield return item;
                }
            }
        }

        /// <summary>A new site user made from the world's account with that login (null: there is none).</summary>
        public SiteUser AddUser(World world, string loginName)
        {
            Account account = world.FindAccount(loginName);
            if (account == null) return null;
            string login = world.TenantOf(this) != null ? "i:0#.f|membership|" + account.LoginName : account.LoginName;
            var user = new SiteUser { Id = NextPrincipalId++, LoginName = login, Title = account.Title, Email = account.Email, Created = DateTime.UtcNow };
            Users.Add(user);
            world.LogChange(this, "User", "Add", userId: user.Id);
            return user;
        }

        public SiteGroup FindGroup(int id)
        {
            return Groups.FirstOrDefault(g => g.Id == id);
        }

        public SiteUser FindUserById(int id)
        {
            return Users.FirstOrDefault(u => u.Id == id);
        }

        public RoleDefinition FindRoleDefinition(string name)
        {
            return RoleDefinitions.FirstOrDefault(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The principal ids that stand for the user: the user and the site groups that hold him.</summary>
        public IEnumerable<int> PrincipalIdsOf(SiteUser user)
        {
            return new[] { user.Id }.Concat(Groups.Where(g => g.UserIds.Contains(user.Id)).Select(g => g.Id));
        }

        /// <summary>The permission names the user holds through the given role assignments (all of them for a site admin).</summary>
        public IEnumerable<string> PermissionsOf(SiteUser user, IEnumerable<RoleAssignment> assignments)
        {
            // A site admin gets only the permission names that some role definition of the site
            // lists, whereas SharePoint grants a site collection administrator every permission.
            if (user == null) return Enumerable.Empty<string>();
            if (user.IsSiteAdmin) return RoleDefinitions.SelectMany(r => r.Permissions).Distinct();
            var ids = PrincipalIdsOf(user).ToList();
            return assignments.Where(a => ids.Contains(a.PrincipalId)).SelectMany(a => a.RoleDefinitions)
                .Select(FindRoleDefinition).Where(r => r != null).SelectMany(r => r.Permissions).Distinct();
        }
    }
}
