// Stand-in for CSOM's SecurableObject: what Web, List and ListItem share (role assignments held or
// inherited from the parent scope, resetting the inheritance, effective permissions).
using System;
using System.Collections.Generic;
using System.Linq;
using SharePointWorld;
using W = SharePointWorld;

namespace Microsoft.SharePoint.Client
{
    public class SecurableObject : ClientObject
    {
        private readonly Func<SecurableObject> parent;

        /// <param name="resolver">finds the world object (W.Web, SPList, ListItem) that holds the role assignments</param>
        /// <param name="parent">the scope it inherits from (null: none)</param>
        internal SecurableObject(ClientRuntimeContext context, Func<ISecurable> resolver, Func<SecurableObject> parent = null) : base(context, resolver)
        {
            this.parent = parent;
        }

        internal ISecurable Scope
        {
            get { return (ISecurable)Resolve(); }
        }

        internal virtual SecurableObject ParentScope
        {
            get { return parent == null ? null : parent(); }
        }

        /// <summary>The world object that holds this object's role assignments: itself, or the nearest ancestor with unique ones.</summary>
        internal ISecurable EffectiveScope
        {
            get
            {
                SecurableObject p = ParentScope;
                return Scope.HasUniqueRoleAssignments || p == null ? Scope : p.EffectiveScope;
            }
        }

        /// <summary>Object type and ids under which this scope's changes enter the change log.</summary>
        internal virtual string ChangeObjectType
        {
            get { return "Web"; }
        }

        internal virtual Guid ChangeWebId
        {
            get { return Guid.Empty; }
        }

        internal virtual Guid ChangeListId
        {
            get { return Guid.Empty; }
        }

        internal virtual int ChangeItemId
        {
            get { return 0; }
        }

        internal void LogChange(string objectType, string changeType, int groupId = 0, int userId = 0)
        {
            Ctx.Changed = true;
            ChangeEntry entry = Ctx.World.LogChange(Ctx.SiteData, objectType, changeType, ChangeWebId, ChangeListId, ChangeItemId, groupId, userId);
            if (Scope is W.ListItem item) entry.UniqueId = item.UniqueId;
        }

        internal void RequireUnique()
        {
            if (!Scope.HasUniqueRoleAssignments) throw new ServerException("This operation is not allowed on an object that inherits permissions.");
        }

        /// <summary>The role assignments in force here, as the caller may read them: a site user who lacks EnumeratePermissions
        /// here is refused (the stand-in keeps no site membership, so a login that is no site user is not).</summary>
        internal List<W.RoleAssignment> ReadableRoleAssignments
        {
            get
            {
                if (Ctx.Credentials != null && Ctx.SiteData.FindUser(Ctx.LoginName) != null && !PermissionsOf(Ctx.LoginName).Has(PermissionKind.EnumeratePermissions))
                    throw new ServerException("Access denied. You do not have permission to perform this action or access this resource.");
                return EffectiveScope.RoleAssignments.ToList();
            }
        }

        public bool HasUniqueRoleAssignments
        {
            get { return Scope.HasUniqueRoleAssignments; }
        }

        public RoleAssignmentCollection RoleAssignments
        {
            get { return new RoleAssignmentCollection(this); }
        }

        public void ResetRoleInheritance()
        {
            Ctx.Enqueue(() =>
            {
                if (ParentScope == null) throw new ServerException("The root site of a site collection cannot inherit permissions.");
                Scope.HasUniqueRoleAssignments = false;
                Scope.RoleAssignments = new List<W.RoleAssignment>();
                LogChange(ChangeObjectType, "ScopeDelete");
            });
        }

        /// <summary>The permissions the named user holds on this object.</summary>
        internal BasePermissions PermissionsOf(string loginName)
        {
            SiteCollection site = Ctx.SiteData;
            return BasePermissions.Of(site.PermissionsOf(site.FindUser(loginName), EffectiveScope.RoleAssignments));
        }

        public ClientResult<BasePermissions> GetUserEffectivePermissions(string userName)
        {
            return new ClientResult<BasePermissions>(() => PermissionsOf(userName));
        }
    }
}
