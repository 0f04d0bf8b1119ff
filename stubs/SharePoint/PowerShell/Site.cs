// Stand-in for SharePoint's server object model (Microsoft.SharePoint): site collections, webs, lists,
// users and auditing over the stand-in's world, as the farm's PowerShell scripts use them. Changes
// (audit settings, users) are written back to the world at once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.SharePoint.Administration;
using SharePointWorld;
using W = SharePointWorld;

namespace Microsoft.SharePoint
{
    /// <summary>
    /// Wraps the world's site collections, webs, users and audit log in SharePoint-shaped objects,
    /// and setters and Update methods write into the world and save it at once. Unlike the real
    /// SPSite and SPWeb, which implement IDisposable and must be disposed, neither class here
    /// implements IDisposable.
    /// </summary>
    public class SPException : Exception
    {
        public SPException(string message) : base(message)
        {
        }
    }

    public class SPSite
    {
        internal readonly SiteCollection Data;
        private SPAudit audit;

        public SPSite(string requestUrl)
        {
            Data = World.Current.FindSite(requestUrl);
            ContentDatabase = SPFarm.GetAll().SelectMany(f => f.WebApplications).SelectMany(a => a.ContentDatabases).FirstOrDefault(d => d.Data.Sites.Contains(Data));
            if (ContentDatabase == null)
                throw new FileNotFoundException("The site " + requestUrl + " could not be found in the Web application.");
        }

        internal SPSite(SPContentDatabase contentDatabase, SiteCollection data)
        {
            ContentDatabase = contentDatabase;
            Data = data;
        }

        internal World World => ContentDatabase.Farm.world;
        public SPContentDatabase ContentDatabase { get; }
        public SPWebApplication WebApplication => ContentDatabase.WebApplication;
        public Guid Id => Data.Id;
        public string Url => Data.Url.TrimEnd('/');
        public SPWeb RootWeb => new SPWeb(this, Data.RootWeb);
        public List<SPWeb> AllWebs => Data.AllWebs().Select(w => new SPWeb(this, w)).ToList();
        public SPUser Owner => Data.FindUser(Data.OwnerLogin) == null ? null : new SPUser(this, Data.FindUser(Data.OwnerLogin));
        public UsageInfo Usage => new UsageInfo { Storage = Data.Storage };
        public bool ReadOnly => Data.ReadOnly;
        public SPAudit Audit => audit ?? (audit = new SPAudit(this));

        public string CurrentChangeToken => Client.ChangeToken.For(Data, Data.Changes.LastOrDefault()).StringValue;

        public bool TrimAuditLog
        {
            get { return Data.TrimAuditLog; }
            set { Data.TrimAuditLog = value; World.Save(); }
        }

        public int AuditLogTrimmingRetention
        {
            get { return Data.AuditLogTrimmingRetention; }
            set { Data.AuditLogTrimmingRetention = value; World.Save(); }
        }

        public struct UsageInfo
        {
            public long Storage;
        }
    }

    public class SPWeb
    {
        internal readonly W.Web Data;

        internal SPWeb(SPSite site, W.Web data)
        {
            Site = site;
            Data = data;
        }

        private W.Web parent => Site.Data.ParentOf(Data);

        public SPSite Site { get; }
        public Guid Id => Data.Id;
        public string Url => new Uri(new Uri(Site.Url), Data.ServerRelativeUrl).ToString().TrimEnd('/');
        public string Title => Data.Title;
        public string Description => Data.Description;
        public DateTime Created => Data.Created;
        public DateTime LastItemModifiedDate => Data.LastItemModifiedDate;
        public Guid ParentWebId => parent == null ? Guid.Empty : parent.Id;
        public SPWeb ParentWeb => parent == null ? null : new SPWeb(Site, parent);
        public List<SPWeb> Webs => Data.Webs.Select(w => new SPWeb(Site, w)).ToList();
        /// <summary>
        /// Each list is exposed only as an SPListInfo with BaseType and Hidden, whereas the real
        /// SPWeb.Lists gives full SPList objects.
        /// </summary>
        public List<SPListInfo> Lists => Data.Lists.Select(l => new SPListInfo(l)).ToList();
        public List<string> Fields => Data.Fields;
        public List<SiteGroup> SiteGroups => Site.Data.Groups;
        public List<SiteUser> SiteUsers => Site.Data.Users;
        public bool HasUniqueRoleAssignments => Data.HasUniqueRoleAssignments;
        public bool QuickLaunchEnabled => Data.QuickLaunchEnabled;
        public bool RecycleBinEnabled => Site.WebApplication.RecycleBinEnabled;
        public bool SyndicationEnabled => Data.SyndicationEnabled;
        public bool UIVersionConfigurationEnabled => Data.UIVersionConfigurationEnabled;
        public int UIVersion => Site.Data.CompatibilityLevel == 14 ? 4 : 15;
        public string MasterUrl => Data.MasterUrl;
        public string CustomMasterUrl => Data.CustomMasterUrl;
        public string ServerRelativeUrl => Data.ServerRelativeUrl;
        public SPFolder RootFolder => new SPFolder { ServerRelativeUrl = Data.ServerRelativeUrl };
        public int Language => Data.Language;
        public int Configuration => Data.Configuration;

        /// <summary>The recycle-bin items deleted from this web (not from a web below it).</summary>
        public List<RecycleBinItem> RecycleBin => Site.Data.RecycleBinOf(Data).ToList();

        /// <summary>The account running the farm's PowerShell: the farm account.</summary>
        public SPUser CurrentUser => new SPUser(Site, Site.Data.FindUser(Site.World.FarmAccount)
            ?? new SiteUser { Id = 1073741823, LoginName = "SHAREPOINT\\system", Title = "System Account" });

        public SPUser EnsureUser(string logonName)
        {
            SiteUser user = Site.Data.FindUser(logonName);
            if (user == null)
            {
                user = Site.Data.AddUser(Site.World, logonName) ?? throw new SPException("The user does not exist or is not unique.");
                Site.World.Save();
            }
            return new SPUser(Site, user);
        }
    }

    public class SPFolder
    {
        public string ServerRelativeUrl { get; set; }
    }

    public enum SPBaseType
    {
        GenericList = 0,
        DocumentLibrary = 1,
    }

    public class SPListInfo
    {
        internal readonly W.SPList Data;

        internal SPListInfo(W.SPList data)
        {
            Data = data;
        }

        public SPBaseType BaseType => (SPBaseType)Data.BaseType;
        public bool Hidden => Data.Hidden;
    }

    public class SPUser
    {
        private readonly SPSite site;
        internal readonly SiteUser Data;

        internal SPUser(SPSite site, SiteUser data)
        {
            this.site = site;
            Data = data;
            IsSiteAdmin = data.IsSiteAdmin;
        }

        public int ID => Data.Id;
        public string DisplayName => Data.Title;
        public string Title => Data.Title;
        public bool IsSiteAdmin { get; set; }

        public void Update()
        {
            Data.IsSiteAdmin = IsSiteAdmin;
            site.World.LogChange(site.Data, "User", "Update", userId: Data.Id);
            site.World.Save();
        }
    }

    [Flags]
    public enum SPAuditMaskType
    {
        None = 0,
        CheckOut = 1,
        CheckIn = 2,
        View = 4,
        Delete = 8,
        Update = 16,
        ProfileChange = 32,
        ChildDelete = 64,
        SchemaChange = 128,
        SecurityChange = 256,
        Undelete = 512,
        Workflow = 1024,
        Copy = 2048,
        Move = 4096,
        Search = 8192,
        All = -1,
    }

    public enum SPAuditEventType
    {
        View = 3, Update = 5, SecRoleBindUpdate = 38, Custom = 100,
    }

    public class SPAudit
    {
        private readonly SPSite site;

        internal SPAudit(SPSite site)
        {
            this.site = site;
            AuditFlags = (SPAuditMaskType)site.Data.AuditFlags;
        }

        public SPAuditMaskType AuditFlags { get; set; }

        public void Update()
        {
            site.Data.AuditFlags = (int)AuditFlags;
            site.World.Save();
        }

        public List<SPAuditEntry> GetEntries(SPAuditQuery query)
        {
            return site.Data.AuditEntries.Where(e => e.Occurred >= query.Start).OrderBy(e => e.Occurred).Select(e => new SPAuditEntry(site, e)).ToList();
        }
    }

    public class SPAuditQuery
    {
        internal DateTime Start = DateTime.MinValue;

        /// <summary>
        /// The site argument is ignored here; GetEntries reads the log of whichever SPAudit the
        /// query is passed to.
        /// </summary>
        public SPAuditQuery(SPSite site)
        {
        }

        public void SetRangeStart(DateTime start)
        {
            Start = start;
        }
    }

    public class SPAuditEntry
    {
        private readonly AuditEntry data;

        internal SPAuditEntry(SPSite site, AuditEntry data)
        {
            SiteId = site.Id;
            this.data = data;
        }

        public Guid SiteId { get; }
        public Guid ItemId => data.ItemId;
        public string ItemType => data.ItemType;
        public int UserId => data.UserId;
        public string DocLocation => data.DocLocation;
        public string LocationType => data.LocationType;
        public DateTime Occurred => data.Occurred;
        /// <summary>
        /// An event name that this short enum lacks comes back as Custom, whereas the real enum has
        /// a member for each built-in event.
        /// </summary>
        public SPAuditEventType Event => Enum.TryParse(data.EventType, out SPAuditEventType type) ? type : SPAuditEventType.Custom;
        public string EventSource => data.EventSource;
        public string SourceName => data.SourceName;
        public string EventData => data.EventData;
        public string MachineName => data.MachineName;
        public string MachineIP => data.MachineIP;
    }
}
