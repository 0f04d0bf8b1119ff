// Stand-in for SharePoint's server object model, administration part (Microsoft.SharePoint.Administration):
// farms, servers, web applications, content databases and deleted site collections over the stand-in's
// world, as the farm's PowerShell (Modules/Microsoft.SharePoint.PowerShell) returns them.
using System;
using System.Collections.Generic;
using System.Linq;
using SharePointWorld;

namespace Microsoft.SharePoint.Administration
{
    public class SPFarm
    {
        internal readonly World world;
        internal readonly Farm Data;

        internal SPFarm(World world, Farm data)
        {
            this.world = world;
            Data = data;
        }

        public static List<SPFarm> GetAll()
        {
            World w = World.Current;
            return w.Farms.Select(f => new SPFarm(w, f)).ToList();
        }

        public Guid Id => Data.Id;
        public string Name => Data.Name;
        public string DisplayName => Data.Name;
        public System.Version BuildVersion => System.Version.Parse(Data.BuildVersion);
        public string Status => Data.Status;
        public SPProcessAccount DefaultServiceAccount => new SPProcessAccount { Name = Data.ServiceAccount };
        public List<SPServer> Servers => Data.Servers.Select(n => new SPServer { Name = n }).ToList();
        public long DiskSizeRequired => Data.WebApplications.SelectMany(a => a.ContentDatabases).Sum(d => d.DiskSizeRequired);
        public int EncodedFarmId => Data.EncodedFarmId;
        public SPFarm Parent => this;
        public int PersistedFileChunkSize => Data.PersistedFileChunkSize;
        public ProductList Products => new ProductList(Data.Products);
        public long Version => Data.Version;
        public List<SPWebApplication> WebApplications => Data.WebApplications.Select(a => new SPWebApplication(this, a)).ToList();
        public List<SPDeletedSite> DeletedSites => Data.DeletedSites.Select(d => new SPDeletedSite { SiteId = d.SiteId, WebApplicationId = d.WebApplicationId }).ToList();
    }

    /// <summary>The farm's products; written as text, they are listed with ';'.</summary>
    public class ProductList : List<string>
    {
        internal ProductList(IEnumerable<string> products) : base(products)
        {
        }

        public override string ToString() => string.Join(";", this);
    }

    /// <summary>
    /// Each server carries only its name, whereas SharePoint's SPServer also exposes its address,
    /// role and service instances.
    /// </summary>
    public class SPServer
    {
        public string Name { get; set; }
    }

    public class SPProcessAccount
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// The pool carries only its display name, whereas SharePoint's application pool also has its
    /// identity type and user name.
    /// </summary>
    public class SPApplicationPool
    {
        public string DisplayName { get; set; }
    }

    /// <summary>
    /// Only the site and web application ids are kept, whereas SharePoint's deleted-site objects
    /// also give the path and the deletion time.
    /// </summary>
    public class SPDeletedSite
    {
        public Guid SiteId { get; set; }
        public Guid WebApplicationId { get; set; }
    }

    public class SPWebApplication
    {
        internal readonly WebApplication Data;

        internal SPWebApplication(SPFarm farm, WebApplication data)
        {
            Farm = farm;
            Data = data;
        }

        public SPFarm Farm { get; }
        public Guid Id => Data.Id;
        public string Name => Data.Name;
        public string DisplayName => Data.Name;
        public string Url => Data.Url;
        public SPApplicationPool ApplicationPool => new SPApplicationPool { DisplayName = Data.ApplicationPool };
        public long Version => Data.Version;
        public bool IsAdministrationWebApplication => Data.IsAdministrationWebApplication;
        public List<SPContentDatabase> ContentDatabases => Data.ContentDatabases.Select(d => new SPContentDatabase(this, d)).ToList();
        public List<SPSite> Sites => ContentDatabases.SelectMany(d => d.Sites).ToList();
        public int AlertFlags => Data.AlertFlags;
        public bool AlertsEnabled => Data.AlertsEnabled;
        public bool ChangeLogExpirationEnabled => Data.ChangeLogExpirationEnabled;
        public TimeSpan ChangeLogRetentionPeriod => TimeSpan.FromDays(Data.ChangeLogRetentionDays);
        public long DiskSizeRequired => Data.ContentDatabases.Sum(d => d.DiskSizeRequired);
        public bool DocumentConversionsEnabled => Data.DocumentConversionsEnabled;
        public string DocumentConversionsSchedule => Data.DocumentConversionsSchedule;
        public int MaximumFileSize => Data.MaximumFileSize;
        public bool NeedsUpgrade => Data.NeedsUpgrade;
        public bool RecycleBinCleanUpEnabled => Data.RecycleBinCleanUpEnabled;
        public bool RecycleBinEnabled => Data.RecycleBinEnabled;
        public int RecycleBinRetentionPeriod => Data.RecycleBinRetentionPeriod;
        public string Status => Data.Status;
        public TimeSpan UnusedSiteNotificationPeriod => TimeSpan.FromDays(Data.UnusedSiteNotificationDays);
        public int UnusedSiteNotificationsBeforeDeletion => Data.UnusedSiteNotificationsBeforeDeletion;
    }

    public class SPContentDatabase
    {
        internal readonly ContentDatabase Data;

        internal SPContentDatabase(SPWebApplication webApplication, ContentDatabase data)
        {
            WebApplication = webApplication;
            Data = data;
        }

        public SPWebApplication WebApplication { get; }
        public SPWebApplication Parent => WebApplication;
        public SPFarm Farm => WebApplication.Farm;
        public Guid Id => Data.Id;
        public string DisplayName => Data.Name;
        public long Version => Data.Version;
        public string Status => Data.Status;
        public string Server => Data.Server;
        public SPServer FailOverServer => Data.FailOverServer == null ? null : new SPServer { Name = Data.FailOverServer };
        public long DiskSizeRequired => Data.DiskSizeRequired;
        public int CurrentSiteCount => Data.Sites.Count;
        public List<SPSite> Sites => Data.Sites.Select(s => new SPSite(this, s)).ToList();
        public string DatabaseConnectionString => "Data Source=" + Server + ";Initial Catalog=" + Data.Name + ";Integrated Security=True;Enlist=False;Pooling=True;Min Pool Size=0;Max Pool Size=100;Connect Timeout=15";
        public string LegacyDatabaseConnectionString => DatabaseConnectionString;
        public string NormalizedDataSource => Server;
        public int MaximumSiteCount => Data.MaximumSiteCount;
        public int WarningSiteCount => Data.WarningSiteCount;
    }
}
