// Stand-in for CSOM's change log types: ChangeQuery, ChangeToken ("1;3;<siteId>;<ticks>;<number>"),
// Change and its kinds, over the change log of a site collection in the stand-in's world.
using System;
using System.Collections.Generic;
using SharePointWorld;

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// Only eight kinds are declared here. CSOM's ChangeType also has kinds such as NoChange,
    /// Rename, Restore and ScopeAdd. Change.ChangeType parses the entry's kind name with
    /// Enum.Parse, so an entry whose kind is not among these eight throws ArgumentException in this
    /// stub, where CSOM would return that kind.
    /// </summary>
    public enum ChangeType
    {
        Add = 1,
        Update = 2,
        DeleteObject = 3,
        AssignmentAdd = 11,
        AssignmentDelete = 12,
        MemberAdd = 13,
        MemberDelete = 14,
        ScopeDelete = 18,
    }

    public class ChangeToken
    {
        public string StringValue { get; set; }

        /// <summary>The change-log sequence number the token stands at (0 for an empty token).</summary>
        internal long Number
        {
            get
            {
                string[] parts = (StringValue ?? "").Split(';');
                return parts.Length == 5 && long.TryParse(parts[4], out long n) ? n : 0;
            }
        }

        /// <summary>The token at the change-log entry (at none: the empty log, now).</summary>
        internal static ChangeToken For(SiteCollection site, ChangeEntry entry)
        {
            return new ChangeToken { StringValue = "1;3;" + site.Id + ";" + (entry == null ? DateTime.UtcNow : entry.Time).Ticks + ";" + (entry == null ? 0 : entry.Number) };
        }
    }

    public class ChangeQuery
    {
        /// <summary>The change and object types that have no property here (group membership; site, file, folder, security policy) follow these.</summary>
        private readonly bool allChangeTypes, allObjectTypes;

        public ChangeQuery(bool allChangeTypes, bool allObjectTypes)
        {
            Add = Update = DeleteObject = RoleAssignmentAdd = RoleAssignmentDelete = this.allChangeTypes = allChangeTypes;
            Web = List = Item = Group = User = this.allObjectTypes = allObjectTypes;
        }

        public bool Add { get; set; }
        public bool Update { get; set; }
        public bool DeleteObject { get; set; }
        public bool RoleAssignmentAdd { get; set; }
        public bool RoleAssignmentDelete { get; set; }
        public bool Web { get; set; }
        public bool List { get; set; }
        public bool Item { get; set; }
        public bool Group { get; set; }
        public bool User { get; set; }
        public ChangeToken ChangeTokenStart { get; set; }
        public ChangeToken ChangeTokenEnd { get; set; }

        /// <summary>Whether the query selects the entry. Role assignment entries (and breaking/resetting inheritance) count as
        /// changes of the web, list or item they were made on, and are selected by that object type or by all object types.</summary>
        internal bool Selects(ChangeEntry entry)
        {
            bool changeType;
            switch (entry.ChangeType)
            {
                case "Add": changeType = Add; break;
                case "Update": changeType = Update; break;
                case "DeleteObject": changeType = DeleteObject; break;
                case "MemberAdd":
                case "MemberDelete": changeType = allChangeTypes; break;
                case "AssignmentAdd": changeType = RoleAssignmentAdd; break;
                case "AssignmentDelete":
                case "ScopeDelete": changeType = RoleAssignmentDelete; break;
                default: changeType = false; break;
            }
            string scope = Change.ScopeOf(entry);
            bool objectType;
            switch (scope)
            {
                case "Site": objectType = allObjectTypes; break;
                case "Web": objectType = Web; break;
                case "List": objectType = List; break;
                case "Item": objectType = Item; break;
                case "Group": objectType = Group; break;
                case "User": objectType = User; break;
                default: objectType = false; break;
            }
            bool security = entry.ChangeType.StartsWith("Assignment") || entry.ChangeType.StartsWith("Scope");
            return changeType && (objectType || (security && allObjectTypes));
        }
    }

    /// <summary>
    /// Unlike CSOM's Change, this stub has no Time property. The time of a change is reachable only
    /// through the ticks inside its ChangeToken string.
    /// </summary>
    public class Change : ClientObject
    {
        internal Change(ClientRuntimeContext context, SiteCollection site, ChangeEntry entry) : base(context, () => entry)
        {
            Entry = entry;
            ChangeToken = ChangeToken.For(site, entry);
            SiteId = site.Id;
        }

        internal ChangeEntry Entry { get; private set; }

        public ChangeToken ChangeToken { get; private set; }

        public ChangeType ChangeType
        {
            get { return (ChangeType)Enum.Parse(typeof(ChangeType), Entry.ChangeType); }
        }

        public Guid SiteId { get; private set; }

        /// <summary>The kind of object the entry is about; a role assignment entry is about the item, list or web it was made on.</summary>
        internal static string ScopeOf(ChangeEntry entry)
        {
            if (entry.ObjectType != "RoleAssignment") return entry.ObjectType;
            return entry.ItemId != 0 ? "Item" : entry.ListId != Guid.Empty ? "List" : "Web";
        }

        internal static Change Of(ClientRuntimeContext context, SiteCollection site, ChangeEntry entry)
        {
            switch (ScopeOf(entry))
            {
                case "Web": return new ChangeWeb(context, site, entry);
                case "List": return new ChangeList(context, site, entry);
                case "Item": return new ChangeItem(context, site, entry);
                case "Group": return new ChangeGroup(context, site, entry);
                case "User": return new ChangeUser(context, site, entry);
                default: return new Change(context, site, entry);
            }
        }
    }

    public class ChangeWeb : Change
    {
        internal ChangeWeb(ClientRuntimeContext context, SiteCollection site, ChangeEntry entry) : base(context, site, entry)
        {
        }

        public Guid WebId
        {
            get { return Entry.WebId; }
        }
    }

    public class ChangeList : Change
    {
        internal ChangeList(ClientRuntimeContext context, SiteCollection site, ChangeEntry entry) : base(context, site, entry)
        {
        }

        public Guid ListId
        {
            get { return Entry.ListId; }
        }

        public Guid WebId
        {
            get { return Entry.WebId; }
        }
    }

    public class ChangeItem : Change
    {
        internal ChangeItem(ClientRuntimeContext context, SiteCollection site, ChangeEntry entry) : base(context, site, entry)
        {
        }

        public int ItemId
        {
            get { return Entry.ItemId; }
        }

        public Guid UniqueId
        {
            get { return Entry.UniqueId; }
        }

        public Guid ListId
        {
            get { return Entry.ListId; }
        }

        public Guid WebId
        {
            get { return Entry.WebId; }
        }
    }

    public class ChangeGroup : Change
    {
        internal ChangeGroup(ClientRuntimeContext context, SiteCollection site, ChangeEntry entry) : base(context, site, entry)
        {
        }

        public int GroupId
        {
            get { return Entry.GroupId; }
        }
    }

    public class ChangeUser : Change
    {
        internal ChangeUser(ClientRuntimeContext context, SiteCollection site, ChangeEntry entry) : base(context, site, entry)
        {
        }

        public int UserId
        {
            get { return Entry.UserId; }
        }
    }

    public class ChangeCollection : ClientObjectCollection<Change>
    {
        internal ChangeCollection(ClientContext context, Func<IEnumerable<Change>> changes) : base(context, changes)
        {
        }
    }
}
