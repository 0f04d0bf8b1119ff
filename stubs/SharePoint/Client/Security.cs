// Stand-in for CSOM's permission types: PermissionKind, BasePermissions, role definitions, role
// definition bindings and role assignments, over the role definitions and role assignments of the
// stand-in's world.
using System;
using System.Collections.Generic;
using System.Linq;
using SharePointWorld;
using W = SharePointWorld;

namespace Microsoft.SharePoint.Client
{
    public enum PermissionKind
    {
        EmptyMask = 0,
        ViewListItems = 1,
        AddListItems = 2,
        EditListItems = 3,
        DeleteListItems = 4,
        ApproveItems = 5,
        OpenItems = 6,
        ViewVersions = 7,
        DeleteVersions = 8,
        CancelCheckout = 9,
        ManagePersonalViews = 10,
        ManageLists = 12,
        ViewFormPages = 13,
        AnonymousSearchAccessList = 14,
        Open = 17,
        ViewPages = 18,
        AddAndCustomizePages = 19,
        ApplyThemeAndBorder = 20,
        ApplyStyleSheets = 21,
        ViewUsageData = 22,
        CreateSSCSite = 23,
        ManageSubwebs = 24,
        CreateGroups = 25,
        ManagePermissions = 26,
        BrowseDirectories = 27,
        BrowseUserInfo = 28,
        AddDelPrivateWebParts = 29,
        UpdatePersonalWebParts = 30,
        ManageWeb = 31,
        AnonymousSearchAccessWebLists = 32,
        UseClientIntegration = 37,
        UseRemoteAPIs = 38,
        ManageAlerts = 39,
        CreateAlerts = 40,
        EditMyUserInfo = 41,
        EnumeratePermissions = 63,
        FullMask = 65,
    }

    /// <summary>
    /// CSOM's RoleType also names Reviewer and System, which are missing here.
    /// </summary>
    public enum RoleType
    {
        None = 0,
        Guest = 1,
        Reader = 2,
        Contributor = 3,
        WebDesigner = 4,
        Administrator = 5,
        Editor = 6,
    }

    /// <summary>A 64-bit permission mask: bit (kind - 1) for each PermissionKind.</summary>
    public class BasePermissions
    {
        public uint Low { get; set; }
        public uint High { get; set; }

        /// <summary>
        /// CSOM's BasePermissions also has Clear, ClearAll and HasPermissions, which are missing
        /// here.
        /// </summary>
        public void Set(PermissionKind perm)
        {
            if (perm == PermissionKind.FullMask)
            {
                Low = uint.MaxValue;
                High = int.MaxValue;
                return;
            }
            int bit = (int)perm - 1;
            if (bit < 0) return;
            if (bit < 32) Low |= 1u << bit;
            else High |= 1u << (bit - 32);
        }

        internal static BasePermissions Of(IEnumerable<string> permissionKindNames)
        {
            var permissions = new BasePermissions();
            foreach (string name in permissionKindNames) permissions.Set((PermissionKind)Enum.Parse(typeof(PermissionKind), name));
            return permissions;
        }

        public bool Has(PermissionKind perm)
        {
            if (perm == PermissionKind.EmptyMask) return true;
            if (perm == PermissionKind.FullMask) return Low == uint.MaxValue && High == int.MaxValue;
            int bit = (int)perm - 1;
            return bit < 32 ? (Low & (1u << bit)) != 0 : (High & (1u << (bit - 32))) != 0;
        }
    }

    public class RoleDefinition : ClientObject<W.RoleDefinition>
    {
        internal RoleDefinition(ClientRuntimeContext context, Func<W.RoleDefinition> resolver) : base(context, resolver)
        {
        }

        internal override string NotFoundMessage
        {
            get { return "Permission level cannot be found."; }
        }

        public int Id
        {
            get { return Data.Id; }
        }

        public string Name
        {
            get { return Data.Name; }
        }

        public string Description
        {
            get { return Data.Description; }
        }

        public RoleType RoleTypeKind
        {
            get { return (RoleType)Data.RoleTypeKind; }
        }

        public bool Hidden
        {
            get { return Data.Hidden; }
        }

        public int Order
        {
            get { return Data.Order; }
        }

        public BasePermissions BasePermissions
        {
            get { return BasePermissions.Of(Data.Permissions); }
        }
    }

    public class RoleDefinitionCollection : ClientObjectCollection<RoleDefinition>
    {
        internal RoleDefinitionCollection(ClientContext context) : base(context, () => context.SiteData.RoleDefinitions.Select(r => new RoleDefinition(context, () => r)))
        {
        }

        public RoleDefinition GetByName(string name)
        {
            return new RoleDefinition(Context, () => Ctx.SiteData.FindRoleDefinition(name));
        }

        public RoleDefinition GetByType(RoleType roleType)
        {
            return new RoleDefinition(Context, () => Ctx.SiteData.RoleDefinitions.FirstOrDefault(r => r.RoleTypeKind == (int)roleType));
        }
    }

    /// <summary>The role definitions of a role assignment, or (made with the public constructor) a list of them to bind.</summary>
    public class RoleDefinitionBindingCollection : ClientObjectCollection<RoleDefinition>
    {
        private readonly List<RoleDefinition> local;
        private readonly RoleAssignment assignment;

        public RoleDefinitionBindingCollection(ClientRuntimeContext context) : this(context, new List<RoleDefinition>())
        {
        }

        private RoleDefinitionBindingCollection(ClientRuntimeContext context, List<RoleDefinition> local) : base(context, () => local)
        {
            this.local = local;
        }

        internal RoleDefinitionBindingCollection(RoleAssignment assignment)
            : base(assignment.Context, () => assignment.Data.RoleDefinitions.ToList().Select(n => new RoleDefinition(assignment.Context, () => ((ClientContext)assignment.Context).SiteData.FindRoleDefinition(n))))
        {
            this.assignment = assignment;
        }

        internal List<string> Names
        {
            get { return this.Select(r => r.Name).ToList(); }
        }

        public void Add(RoleDefinition roleDefinition)
        {
            if (assignment == null)
            {
                local.Add(roleDefinition);
                return;
            }
            Ctx.Enqueue(() =>
            {
                if (!assignment.Data.RoleDefinitions.Contains(roleDefinition.Name)) assignment.Data.RoleDefinitions.Add(roleDefinition.Name);
                assignment.LogChange("AssignmentAdd");
            });
        }

        public void Remove(RoleDefinition roleDefinition)
        {
            if (assignment == null)
            {
                local.Remove(roleDefinition);
                return;
            }
            Ctx.Enqueue(() =>
            {
                assignment.owner.RequireUnique();
                assignment.Data.RoleDefinitions.RemoveAll(n => string.Equals(n, roleDefinition.Name, StringComparison.OrdinalIgnoreCase));
                assignment.LogChange("AssignmentDelete");
            });
        }

        public void RemoveAll()
        {
            if (assignment == null)
            {
                local.Clear();
                return;
            }
            Ctx.Enqueue(() =>
            {
                assignment.owner.RequireUnique();
                assignment.Data.RoleDefinitions.Clear();
                assignment.LogChange("AssignmentDelete");
            });
        }
    }

    public class RoleAssignment : ClientObject<W.RoleAssignment>
    {
        internal readonly SecurableObject owner;

        internal RoleAssignment(SecurableObject owner, Func<W.RoleAssignment> resolver) : base(owner.Context, resolver)
        {
            this.owner = owner;
        }

        internal void LogChange(string changeType)
        {
            SiteCollection site = Ctx.SiteData;
            int id = Data.PrincipalId;
            owner.LogChange("RoleAssignment", changeType, site.FindGroup(id) != null ? id : 0, site.FindUserById(id) != null ? id : 0);
        }

        public Principal Member
        {
            get { return Principal.Of(Ctx, Data.PrincipalId); }
        }

        public RoleDefinitionBindingCollection RoleDefinitionBindings
        {
            get { return new RoleDefinitionBindingCollection(this); }
        }

        /// <summary>Saves the bindings; an assignment left with none is removed.</summary>
        public void Update()
        {
            Ctx.Enqueue(() =>
            {
                owner.RequireUnique();
                if (Data.RoleDefinitions.Count == 0) owner.Scope.RoleAssignments.Remove(Data);
                Ctx.Changed = true;
            });
        }
    }

    public class RoleAssignmentCollection : ClientObjectCollection<RoleAssignment>
    {
        private readonly SecurableObject owner;

        internal RoleAssignmentCollection(SecurableObject owner)
            : base(owner.Context, () => owner.ReadableRoleAssignments.Select(a => new RoleAssignment(owner, () => a)))
        {
            this.owner = owner;
        }

        /// <summary>Gives the principal the bound role definitions here (added to those he already has).</summary>
        public RoleAssignment Add(Principal principal, RoleDefinitionBindingCollection roleBindings)
        {
            W.RoleAssignment added = null;
            Ctx.Enqueue(() =>
            {
                owner.RequireUnique();
                List<string> names = roleBindings.Names;
                added = owner.Scope.RoleAssignments.FirstOrDefault(a => a.PrincipalId == principal.Id);
                if (added == null)
                {
                    added = new W.RoleAssignment { PrincipalId = principal.Id };
                    owner.Scope.RoleAssignments.Add(added);
                }
                foreach (string name in names)
                    if (!added.RoleDefinitions.Contains(name, StringComparer.OrdinalIgnoreCase)) added.RoleDefinitions.Add(name);
                owner.LogChange("RoleAssignment", "AssignmentAdd", principal.Data is SiteGroup ? principal.Id : 0, principal.Data is SiteUser ? principal.Id : 0);
            });
            return new RoleAssignment(owner, () => added);
        }
    }
}
