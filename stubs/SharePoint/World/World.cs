// Stand-in for SharePoint's servers: the whole SharePoint world (farms, site collections, webs, lists,
// items, users, groups, permissions, audit, change log, SharePoint Online tenants, accounts) kept in
// memory and loaded from / written back to the JSON file named by SPMP_STANDIN_DATA.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SharePointWorld
{
    public partial class World
    {
        public List<Account> Accounts { get; set; } = new List<Account>();
        public string FarmAccount { get; set; }
        public List<Farm> Farms { get; set; } = new List<Farm>();
        public List<Tenant> Tenants { get; set; } = new List<Tenant>();
        public long LastChangeNumber { get; set; }

        private static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            WriteIndented = true,
            Converters = { new JsonStringEnumConverter() },
        };

        private static readonly object gate = new object();
        private static World current;
        private static string currentPath;
        private static DateTime currentStamp;

        public static string DataPath
        {
            get { return Environment.GetEnvironmentVariable("SPMP_STANDIN_DATA"); }
        }

        /// <summary>The world of this process, read again when the data file has changed since it was last read or written.</summary>
        public static World Current
        {
            get
            {
                lock (gate)
                {
                    string path = DataPath;
                    if (string.IsNullOrEmpty(path) || !File.Exists(path))
                        throw new InvalidOperationException("SharePoint stand-in: SPMP_STANDIN_DATA names no world file");
                    if (current == null || currentPath != path || File.GetLastWriteTimeUtc(path) != currentStamp)
                    {
                        current = JsonSerializer.Deserialize<World>(File.ReadAllText(path), options);
                        currentPath = path;
                        currentStamp = File.GetLastWriteTimeUtc(path);
                    }
                    return current;
                }
            }
        }

        public void Save()
        {
            lock (gate)
            {
                File.WriteAllText(DataPath, JsonSerializer.Serialize(this, options));
                current = this;
                currentPath = DataPath;
                currentStamp = File.GetLastWriteTimeUtc(DataPath);
            }
        }

        /// <summary>Forgets the changes made in memory and not saved (a refused request), so the data file is read again.</summary>
        public static void Discard()
        {
            lock (gate) current = null;
        }

        public IEnumerable<SiteCollection> AllSites()
        {
            return Farms.SelectMany(f => f.WebApplications).SelectMany(w => w.ContentDatabases).SelectMany(d => d.Sites)
                .Concat(Tenants.SelectMany(t => t.Sites));
        }

        /// <summary>The site collection whose URL is the longest prefix of the given URL.</summary>
        public SiteCollection FindSite(string url)
        {
            string u = Normalize(url);
            return AllSites().Where(s => u == Normalize(s.Url) || u.StartsWith(Normalize(s.Url) + "/", StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(s => s.Url.Length).FirstOrDefault();
        }

        public Tenant FindTenantByAdminUrl(string url)
        {
            return Tenants.FirstOrDefault(t => Normalize(t.AdminUrl) == Normalize(url));
        }

        public Tenant TenantOf(SiteCollection site)
        {
            return Tenants.FirstOrDefault(t => t.Sites.Contains(site));
        }

        public Farm FarmOf(SiteCollection site)
        {
            return Farms.FirstOrDefault(f => f.WebApplications.SelectMany(a => a.ContentDatabases).Any(d => d.Sites.Contains(site)));
        }

        public Account FindAccount(string loginName)
        {
            string l = StripClaims(loginName);
            return Accounts.FirstOrDefault(a => string.Equals(a.LoginName, l, StringComparison.OrdinalIgnoreCase)
                || string.Equals(a.Email, l, StringComparison.OrdinalIgnoreCase));
        }

        public bool Authenticates(string loginName, string password)
        {
            Account account = FindAccount(loginName);
            return account != null && account.Password == password;
        }

        public static string StripClaims(string loginName)
        {
            if (loginName == null) return null;
            int bar = loginName.LastIndexOf('|');
            return bar >= 0 ? loginName.Substring(bar + 1) : loginName;
        }

        public static string Normalize(string url)
        {
            return (url ?? "").TrimEnd('/').ToLowerInvariant();
        }

        /// <summary>Records a change in the site collection's change log and returns it.</summary>
        public ChangeEntry LogChange(SiteCollection site, string objectType, string changeType, Guid webId = default, Guid listId = default, int itemId = 0, int groupId = 0, int userId = 0)
        {
            var entry = new ChangeEntry
            {
                Number = ++LastChangeNumber,
                Time = DateTime.UtcNow,
                ObjectType = objectType,
                ChangeType = changeType,
                WebId = webId,
                ListId = listId,
                ItemId = itemId,
                GroupId = groupId,
                UserId = userId,
            };
            site.Changes.Add(entry);
            return entry;
        }
    }

    public class Account
    {
        public string LoginName { get; set; }
        public string Password { get; set; }
        public string Title { get; set; }
        public string Email { get; set; }
    }

    public partial class Farm
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string BuildVersion { get; set; }
        /// <summary>
        /// A plain string here, where SPFarm.Status is an SPObjectStatus enum value.
        /// </summary>
        public string Status { get; set; } = "Online";
        public string ServiceAccount { get; set; }
        public List<string> Servers { get; set; } = new List<string>();
        public List<string> Products { get; set; } = new List<string>();
        public List<WebApplication> WebApplications { get; set; } = new List<WebApplication>();
        public List<DeletedSite> DeletedSites { get; set; } = new List<DeletedSite>();
    }

    public partial class WebApplication
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }
        public bool IsAdministrationWebApplication { get; set; }
        public string ApplicationPool { get; set; }
        public List<ContentDatabase> ContentDatabases { get; set; } = new List<ContentDatabase>();
    }

    public partial class ContentDatabase
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Server { get; set; }
        public long DiskSizeRequired { get; set; }
        public List<SiteCollection> Sites { get; set; } = new List<SiteCollection>();
    }

    /// <summary>
    /// Keeps only the two ids, where SharePoint's SPDeletedSite also carries the site's path and
    /// its deletion time.
    /// </summary>
    public class DeletedSite
    {
        public Guid SiteId { get; set; }
        public Guid WebApplicationId { get; set; }
    }

    public partial class SiteCollection
    {
        public Guid Id { get; set; }
        public string Url { get; set; }
        public int CompatibilityLevel { get; set; } = 15;
        public bool ReadOnly { get; set; }
        /// <summary>"NoAccess": the site is locked and answers every request with (403) Forbidden.</summary>
        public string LockState { get; set; }
        public bool IsOneDrive { get; set; }
        public string OwnerLogin { get; set; }
        public long Storage { get; set; }
        public int AuditFlags { get; set; }
        public bool TrimAuditLog { get; set; }
        public int AuditLogTrimmingRetention { get; set; }
        public int NextPrincipalId { get; set; } = 100;
        public Web RootWeb { get; set; }
        public List<SiteUser> Users { get; set; } = new List<SiteUser>();
        public List<SiteGroup> Groups { get; set; } = new List<SiteGroup>();
        public List<RoleDefinition> RoleDefinitions { get; set; } = new List<RoleDefinition>();
        public List<ChangeEntry> Changes { get; set; } = new List<ChangeEntry>();
        public List<AuditEntry> AuditEntries { get; set; } = new List<AuditEntry>();
        public List<RecycleBinItem> RecycleBin { get; set; } = new List<RecycleBinItem>();
        public List<UsageDay> Usage { get; set; } = new List<UsageDay>();
        public List<SearchQueryCount> SearchQueries { get; set; } = new List<SearchQueryCount>();

        public IEnumerable<Web> AllWebs()
        {
            var stack = new Stack<Web>();
            stack.Push(RootWeb);
            while (stack.Count > 0)
            {
                Web w = stack.Pop();
                yield return w;
                for (int i = w.Webs.Count - 1; i >= 0; i--) stack.Push(w.Webs[i]);
            }
        }

        public Web ParentOf(Web web)
        {
            return AllWebs().FirstOrDefault(w => w.Webs.Contains(web));
        }

        public SiteUser FindUser(string loginName)
        {
            string l = World.StripClaims(loginName);
            return Users.FirstOrDefault(u => string.Equals(World.StripClaims(u.LoginName), l, StringComparison.OrdinalIgnoreCase));
        }
    }

    public partial class Web
    {
        public Guid Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string ServerRelativeUrl { get; set; }
        public string WebTemplate { get; set; } = "STS";
        public int Language { get; set; } = 1033;
        public DateTime Created { get; set; }
        public DateTime LastItemModifiedDate { get; set; }
        public bool HasUniqueRoleAssignments { get; set; }
        public List<RoleAssignment> RoleAssignments { get; set; } = new List<RoleAssignment>();
        public List<Web> Webs { get; set; } = new List<Web>();
        public List<SPList> Lists { get; set; } = new List<SPList>();
    }

    public partial class SPList
    {
        public Guid Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        /// <summary>0 generic list, 1 document library (CSOM BaseType).</summary>
        public int BaseType { get; set; }
        public bool Hidden { get; set; }
        /// <summary>
        /// Holds the folder's URL as a string, where CSOM's List.RootFolder is a Folder object.
        /// </summary>
        public string RootFolder { get; set; }
        public DateTime Created { get; set; }
        public DateTime LastItemModifiedDate { get; set; }
        public DateTime LastItemDeletedDate { get; set; }
        public bool EnableVersioning { get; set; }
        public bool HasUniqueRoleAssignments { get; set; }
        public List<RoleAssignment> RoleAssignments { get; set; } = new List<RoleAssignment>();
        public List<ListItem> Items { get; set; } = new List<ListItem>();
    }

    /// <summary>A list item; in a document library a file (FSObjType 0) or a folder (FSObjType 1), placed by its server-relative URL.</summary>
    public partial class ListItem
    {
        public int Id { get; set; }
        public Guid UniqueId { get; set; }
        public string Title { get; set; }
        public string ServerRelativeUrl { get; set; }
        public int FSObjType { get; set; }
        public DateTime Created { get; set; }
        public DateTime Modified { get; set; }
        public string AuthorLogin { get; set; }
        public string EditorLogin { get; set; }
        public long Size { get; set; }
        public string ContentType { get; set; } = "Item";
        public bool HasUniqueRoleAssignments { get; set; }
        public List<RoleAssignment> RoleAssignments { get; set; } = new List<RoleAssignment>();
        public List<FileVersion> Versions { get; set; } = new List<FileVersion>();

        public string Name
        {
            get { return ServerRelativeUrl == null ? Title : ServerRelativeUrl.Substring(ServerRelativeUrl.LastIndexOf('/') + 1); }
        }
    }

    /// <summary>An earlier version of a file (only their number is read).</summary>
    public class FileVersion
    {
    }

    public class RoleAssignment
    {
        public int PrincipalId { get; set; }
        /// <summary>
        /// Role definitions are kept by name as strings, where CSOM's RoleAssignment binds
        /// RoleDefinition objects through its RoleDefinitionBindings collection.
        /// </summary>
        public List<string> RoleDefinitions { get; set; } = new List<string>();
    }

    public class RoleDefinition
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        /// <summary>CSOM RoleType value (0 None, 1 Guest, 2 Reader, 3 Contributor, 4 WebDesigner, 5 Administrator, 6 Editor).</summary>
        public int RoleTypeKind { get; set; }
        public int Order { get; set; }
        public bool Hidden { get; set; }
        /// <summary>CSOM PermissionKind names held by this role.</summary>
        public List<string> Permissions { get; set; } = new List<string>();
    }

    public class SiteUser
    {
        public int Id { get; set; }
        public string LoginName { get; set; }
        public string Title { get; set; }
        public string Email { get; set; }
        public bool IsSiteAdmin { get; set; }
        public bool IsHiddenInUI { get; set; }
        /// <summary>CSOM PrincipalType: 1 user, 4 security group.</summary>
        public int PrincipalType { get; set; } = 1;
        public DateTime Created { get; set; }
    }

    public class SiteGroup
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public int OwnerId { get; set; }
        /// <summary>
        /// Members are kept as user ids, where CSOM's Group exposes a Users collection of User
        /// objects.
        /// </summary>
        public List<int> UserIds { get; set; } = new List<int>();
        public bool AllowMembersEditMembership { get; set; }
        public bool AllowRequestToJoinLeave { get; set; }
        public bool OnlyAllowMembersViewMembership { get; set; }
        public bool AutoAcceptRequestToJoinLeave { get; set; }
        public string RequestToJoinLeaveEmailSetting { get; set; }
        public bool IsHiddenInUI { get; set; }
    }

    /// <summary>One entry of a site collection's change log; its Number is the change token's sequence number.</summary>
    public partial class ChangeEntry
    {
        public long Number { get; set; }
        public DateTime Time { get; set; }
        /// <summary>Web, List, Item, Group, User, RoleAssignment, Site.</summary>
        public string ObjectType { get; set; }
        /// <summary>CSOM ChangeType name: Add, Update, DeleteObject, Rename, MemberAdd, MemberDelete, AssignmentAdd, AssignmentDelete ...</summary>
        public string ChangeType { get; set; }
        /// <summary>
        /// Every kind of change keeps all of these ids in one flat entry. Ids that LogChange is not
        /// given stay at Guid.Empty or 0. CSOM instead splits changes into ChangeWeb, ChangeList,
        /// ChangeItem, ChangeGroup, ChangeUser and other types, each carrying only its own ids.
        /// </summary>
        public Guid WebId { get; set; }
        public Guid ListId { get; set; }
        public int ItemId { get; set; }
        public int GroupId { get; set; }
        public int UserId { get; set; }
    }

    public class AuditEntry
    {
        /// <summary>
        /// EventType, ItemType and LocationType are plain strings here, where SharePoint's
        /// SPAuditEntry holds them as SPAuditEventType, SPAuditItemType and SPAuditLocationType
        /// enum values.
        /// </summary>
        public string EventType { get; set; }
        public DateTime Occurred { get; set; }
        public int UserId { get; set; }
        public string DocLocation { get; set; }
        public string ItemType { get; set; }
        public Guid ItemId { get; set; }
        public string EventSource { get; set; } = "SharePoint";
        public string SourceName { get; set; }
        public string EventData { get; set; }
        public string MachineName { get; set; }
        public string MachineIP { get; set; }
        public string LocationType { get; set; } = "Url";
    }

    public class RecycleBinItem
    {
        public string DirName { get; set; }
        /// <summary>A name of CSOM's RecycleBinItemType: "List", "ListItem", "Web" ...</summary>
        public string ItemType { get; set; }
        public DateTime DeletedDate { get; set; }
    }

    public class UsageDay
    {
        public DateTime Date { get; set; }
        public int Hits { get; set; }
        public int UniqueUsers { get; set; }
    }

    public class SearchQueryCount
    {
        public DateTime Date { get; set; }
        public string Query { get; set; }
        public int Count { get; set; }
    }

    public partial class Tenant
    {
        public string Name { get; set; }
        public string AdminUrl { get; set; }
        public string BuildVersion { get; set; }
        public List<SiteCollection> Sites { get; set; } = new List<SiteCollection>();
        public List<UserProfile> Profiles { get; set; } = new List<UserProfile>();
        public List<UnifiedAuditRecord> AuditRecords { get; set; } = new List<UnifiedAuditRecord>();
    }

    public class UserProfile
    {
        public string AccountName { get; set; }
        public string DisplayName { get; set; }
        public string Email { get; set; }
        public string PersonalUrl { get; set; }
    }

    public class UnifiedAuditRecord
    {
        public string RecordType { get; set; }
        public DateTime CreationDate { get; set; }
        public string UserIds { get; set; }
        public string Operations { get; set; }
        public string AuditData { get; set; }
    }
}
