// Stand-in for CSOM's principals: Principal, User, Group and their collections, over the site users
// and site groups of the stand-in's world (changes take effect at ExecuteQuery and enter the change log).
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client.Utilities;
using SharePointWorld;

namespace Microsoft.SharePoint.Client
{
    /// <summary>A site user (data SiteUser) or a site group (data SiteGroup).</summary>
    public class Principal : ClientObject
    {
        internal Principal(ClientRuntimeContext context, Func<object> resolver) : base(context, resolver)
        {
        }

        internal static Principal Of(ClientContext context, int id)
        {
            SiteCollection site = context.SiteData;
            if (site.FindUserById(id) != null) return new User(context, () => site.FindUserById(id));
            return new Group(context, () => site.FindGroup(id));
        }

        internal object Data
        {
            get { return Resolve(); }
        }

        public int Id
        {
            get { return Data is SiteUser u ? u.Id : ((SiteGroup)Data).Id; }
        }

        public string Title
        {
            get { return Data is SiteUser u ? u.Title : ((SiteGroup)Data).Title; }
        }

        public string LoginName
        {
            get { return Data is SiteUser u ? u.LoginName : ((SiteGroup)Data).Title; }
        }

        public bool IsHiddenInUI
        {
            get { return Data is SiteUser u ? u.IsHiddenInUI : ((SiteGroup)Data).IsHiddenInUI; }
        }

        public PrincipalType PrincipalType
        {
            get { return Data is SiteUser u ? (PrincipalType)u.PrincipalType : PrincipalType.SharePointGroup; }
        }
    }

    public class User : Principal
    {
        internal User(ClientRuntimeContext context, Func<SiteUser> resolver) : base(context, resolver)
        {
        }

        internal override string NotFoundMessage
        {
            get { return "User cannot be found."; }
        }

        internal SiteUser UserData
        {
            get { return (SiteUser)Data; }
        }

        public string Email
        {
            get { return UserData.Email; }
        }

        public bool IsSiteAdmin
        {
            get { return UserData.IsSiteAdmin; }
            // The setter writes straight into the site user, so the new value holds at once even
            // if Update and ExecuteQuery never follow. In CSOM, a property set is sent only with
            // the next ExecuteQuery and is kept on the server after Update.
            set { UserData.IsSiteAdmin = value; }
        }

        public GroupCollection Groups
        {
            get { return new GroupCollection(Ctx, () => Ctx.SiteData.Groups.Where(g => g.UserIds.Contains(UserData.Id))); }
        }

        public void Update()
        {
            // Here Update only marks the context changed and logs an entry at ExecuteQuery,
            // because the setters have already stored the values.
            Ctx.Enqueue(() =>
            {
                Ctx.Changed = true;
                Ctx.World.LogChange(Ctx.SiteData, "User", "Update", userId: UserData.Id);
            });
        }

        /// <summary>The site user with that login; one made from the world's accounts when the site has none yet.</summary>
        internal static SiteUser Ensure(ClientContext context, string logonName)
        {
            SiteCollection site = context.SiteData;
            SiteUser user = site.FindUser(logonName);
            if (user != null) return user;
            user = site.AddUser(context.World, logonName) ?? throw new ServerException("The user does not exist or is not unique.");
            context.Changed = true;
            return user;
        }
    }

    public class Group : Principal
    {
        internal Group(ClientRuntimeContext context, Func<SiteGroup> resolver) : base(context, resolver)
        {
        }

        internal override string NotFoundMessage
        {
            get { return "Group cannot be found."; }
        }

        internal SiteGroup GroupData
        {
            get { return (SiteGroup)Data; }
        }

        public string Description
        {
            get { return GroupData.Description; }
        }

        public Principal Owner
        {
            get { return Principal.Of(Ctx, GroupData.OwnerId); }
            // Reads value.Id at once and stores it straight into the group, without waiting for
            // Update and ExecuteQuery as CSOM does.
            set { GroupData.OwnerId = value.Id; }
        }

        public string OwnerTitle
        {
            get { return Owner.Title; }
        }

        public UserCollection Users
        {
            get { return new UserCollection(Ctx, () => GroupData); }
        }

        public bool AllowMembersEditMembership
        {
            get { return GroupData.AllowMembersEditMembership; }
            // This setter and the ones below write into the group data immediately. In CSOM they
            // reach the server only with Update at the next ExecuteQuery.
            set { GroupData.AllowMembersEditMembership = value; }
        }

        public bool AllowRequestToJoinLeave
        {
            get { return GroupData.AllowRequestToJoinLeave; }
            set { GroupData.AllowRequestToJoinLeave = value; }
        }

        public bool OnlyAllowMembersViewMembership
        {
            get { return GroupData.OnlyAllowMembersViewMembership; }
            set { GroupData.OnlyAllowMembersViewMembership = value; }
        }

        public bool AutoAcceptRequestToJoinLeave
        {
            get { return GroupData.AutoAcceptRequestToJoinLeave; }
            set { GroupData.AutoAcceptRequestToJoinLeave = value; }
        }

        public string RequestToJoinLeaveEmailSetting
        {
            get { return GroupData.RequestToJoinLeaveEmailSetting; }
            set { GroupData.RequestToJoinLeaveEmailSetting = value; }
        }

        private SiteUser CurrentUser
        {
            get { return Ctx.SiteData.FindUser(Ctx.LoginName); }
        }

        /// <summary>Whether the current user owns the group (as its owner, or a member of the owner group) or is a site admin.</summary>
        private bool CurrentUserManages
        {
            get
            {
                SiteUser me = CurrentUser;
                if (me == null) return false;
                if (me.IsSiteAdmin || GroupData.OwnerId == me.Id) return true;
                SiteGroup owner = Ctx.SiteData.FindGroup(GroupData.OwnerId);
                return owner != null && owner.UserIds.Contains(me.Id);
            }
        }

        public bool CanCurrentUserEditMembership
        {
            get { return CurrentUserManages || (GroupData.AllowMembersEditMembership && CurrentUser != null && GroupData.UserIds.Contains(CurrentUser.Id)); }
        }

        public bool CanCurrentUserManageGroup
        {
            get { return CurrentUserManages; }
        }

        public bool CanCurrentUserViewMembership
        {
            get { return !GroupData.OnlyAllowMembersViewMembership || CurrentUserManages || (CurrentUser != null && GroupData.UserIds.Contains(CurrentUser.Id)); }
        }

        public void Update()
        {
            Ctx.Enqueue(() =>
            {
                Ctx.Changed = true;
                Ctx.World.LogChange(Ctx.SiteData, "Group", "Update", groupId: GroupData.Id);
            });
        }
    }

    public class GroupCreationInformation
    {
        public string Title { get; set; }
        public string Description { get; set; }
    }

    /// <summary>The users of a site (group null) or of a site group.</summary>
    public class UserCollection : ClientObjectCollection<User>
    {
        private readonly Func<SiteGroup> group;

        internal UserCollection(ClientContext context, Func<SiteGroup> group)
            : base(context, () => (group == null ? context.SiteData.Users : group().UserIds.Select(context.SiteData.FindUserById).Where(u => u != null)).ToList().Select(u => new User(context, () => u)))
        {
            this.group = group;
        }

        private IEnumerable<SiteUser> Members
        {
            get { return group == null ? Ctx.SiteData.Users : group().UserIds.Select(Ctx.SiteData.FindUserById).Where(u => u != null); }
        }

        public User GetById(int userId)
        {
            return new User(Context, () => Members.FirstOrDefault(u => u.Id == userId));
        }

        private User AddSiteUser(Func<SiteUser> find)
        {
            SiteUser added = null;
            Ctx.Enqueue(() =>
            {
                added = find();
                if (group != null && !group().UserIds.Contains(added.Id))
                {
                    group().UserIds.Add(added.Id);
                    Ctx.Changed = true;
                    Ctx.World.LogChange(Ctx.SiteData, "Group", "MemberAdd", groupId: group().Id, userId: added.Id);
                }
            });
            return new User(Context, () => added);
        }

        public User AddUser(User user)
        {
            return AddSiteUser(() => user.UserData);
        }

        private void RemoveSiteUser(Func<SiteUser> find)
        {
            Ctx.Enqueue(() =>
            {
                SiteUser user = find();
                SiteCollection site = Ctx.SiteData;
                if (user == null || (group != null && !group().UserIds.Contains(user.Id))) throw new ServerException("Can not find the user.");
                if (group != null)
                {
                    group().UserIds.Remove(user.Id);
                    Ctx.World.LogChange(site, "Group", "MemberDelete", groupId: group().Id, userId: user.Id);
                }
                else
                {
                    site.Users.Remove(user);
                    foreach (SiteGroup g in site.Groups) g.UserIds.Remove(user.Id);
                    foreach (ISecurable scope in site.AllScopes()) scope.RoleAssignments.RemoveAll(a => a.PrincipalId == user.Id);
                    Ctx.World.LogChange(site, "User", "DeleteObject", userId: user.Id);
                }
                Ctx.Changed = true;
            });
        }

        public void Remove(User user)
        {
            RemoveSiteUser(() => Ctx.SiteData.FindUserById(user.Id));
        }

        public void RemoveById(int id)
        {
            RemoveSiteUser(() => Ctx.SiteData.FindUserById(id));
        }
    }

    public class GroupCollection : ClientObjectCollection<Group>
    {
        internal GroupCollection(ClientContext context, Func<IEnumerable<SiteGroup>> groups)
            : base(context, () => groups().ToList().Select(g => new Group(context, () => g)))
        {
        }

        public Group GetById(int id)
        {
            return new Group(Context, () => Ctx.SiteData.FindGroup(id));
        }

        public Group GetByName(string name)
        {
            return new Group(Context, () => Ctx.SiteData.Groups.FirstOrDefault(g => string.Equals(g.Title, name, StringComparison.OrdinalIgnoreCase)));
        }

        public Group Add(GroupCreationInformation parameters)
        {
            SiteGroup added = null;
            Ctx.Enqueue(() =>
            {
                SiteCollection site = Ctx.SiteData;
                if (site.Groups.Any(g => string.Equals(g.Title, parameters.Title, StringComparison.OrdinalIgnoreCase)))
                    throw new ServerException("The specified name is already in use.");
                SiteUser owner = User.Ensure(Ctx, Ctx.LoginName);
                added = new SiteGroup { Id = site.NextPrincipalId++, Title = parameters.Title, Description = parameters.Description, OwnerId = owner.Id };
                site.Groups.Add(added);
                Ctx.Changed = true;
                Ctx.World.LogChange(site, "Group", "Add", groupId: added.Id);
            });
            return new Group(Context, () => added);
        }

        private void RemoveGroup(Func<SiteGroup> find)
        {
            Ctx.Enqueue(() =>
            {
                SiteCollection site = Ctx.SiteData;
                SiteGroup group = find();
                if (group == null) throw new ServerException("Group cannot be found.");
                site.Groups.Remove(group);
                foreach (ISecurable scope in site.AllScopes()) scope.RoleAssignments.RemoveAll(a => a.PrincipalId == group.Id);
                Ctx.Changed = true;
                Ctx.World.LogChange(site, "Group", "DeleteObject", groupId: group.Id);
            });
        }

        public void Remove(Group group)
        {
            RemoveGroup(() => Ctx.SiteData.FindGroup(group.Id));
        }

        public void RemoveById(int id)
        {
            RemoveGroup(() => Ctx.SiteData.FindGroup(id));
        }
    }
}
