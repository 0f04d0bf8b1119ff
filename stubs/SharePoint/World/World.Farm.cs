// Stand-in for SharePoint's servers: the farm part of the world (farm, web application, content database
// and web settings that the farm's PowerShell reads).
using System.Collections.Generic;

namespace SharePointWorld
{
    public partial class Farm
    {
        public int EncodedFarmId { get; set; }
        public long Version { get; set; } = 1;
        public int PersistedFileChunkSize { get; set; } = 4194304;
    }

    public partial class WebApplication
    {
        public long Version { get; set; } = 1;
        /// <summary>
        /// A plain string here, where SharePoint's SPWebApplication.Status is an SPObjectStatus
        /// enum value; "Online" matches one of that enum's names.
        /// </summary>
        public string Status { get; set; } = "Online";
        public int AlertFlags { get; set; }
        public bool AlertsEnabled { get; set; } = true;
        public bool ChangeLogExpirationEnabled { get; set; } = true;
        public int ChangeLogRetentionDays { get; set; } = 60;
        public bool DocumentConversionsEnabled { get; set; }
        public string DocumentConversionsSchedule { get; set; } = "Hourly";
        public int MaximumFileSize { get; set; } = 250;
        public bool NeedsUpgrade { get; set; }
        public bool RecycleBinCleanUpEnabled { get; set; } = true;
        public bool RecycleBinEnabled { get; set; } = true;
        public int RecycleBinRetentionPeriod { get; set; } = 30;
        public int UnusedSiteNotificationDays { get; set; } = 90;
        public int UnusedSiteNotificationsBeforeDeletion { get; set; } = 28;
    }

    public partial class ContentDatabase
    {
        public long Version { get; set; } = 1;
        /// <summary>
        /// Also a plain string, where SPContentDatabase.Status is an SPObjectStatus enum value.
        /// </summary>
        public string Status { get; set; } = "Online";
        public string FailOverServer { get; set; }
        public int MaximumSiteCount { get; set; } = 5000;
        public int WarningSiteCount { get; set; } = 2000;
    }

    public partial class Web
    {
        public bool QuickLaunchEnabled { get; set; } = true;
        public bool SyndicationEnabled { get; set; } = true;
        public bool UIVersionConfigurationEnabled { get; set; }
        public string MasterUrl { get; set; }
        public string CustomMasterUrl { get; set; }
        public int Configuration { get; set; }
        public List<string> Fields { get; set; } = new List<string>();
    }
}
