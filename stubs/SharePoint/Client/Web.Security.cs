// Stand-in for CSOM's Web (see Site.cs): its core properties, subwebs, users, groups, role
// definitions and role assignments (inherited from the parent web unless unique).
using System;
using System.Collections.Generic;
using System.Linq;
using SharePointWorld;
using W = SharePointWorld;

namespace Microsoft.SharePoint.Client
{
    public partial class Web
    {
        internal W.Web Data
        {
            get { return (W.Web)Resolve(); }
        }

        internal override SecurableObject ParentScope
        {
            get
            {
                W.Web parent = Ctx.SiteData.ParentOf(Data);
                return parent == null ? null : new Web(Context, () => parent);
            }
        }

        internal override Guid ChangeWebId
        {
            get { return Data.Id; }
        }

        public string Description
        {
            get { return Data.Description; }
        }

        public string ServerRelativeUrl
        {
            get { return Data.ServerRelativeUrl; }
        }

        public string Url
        {
            get { return new Uri(Ctx.SiteData.Url).GetLeftPart(UriPartial.Authority) + Data.ServerRelativeUrl.TrimEnd('/'); }
        }

        public DateTime Created
        {
            get { return Data.Created; }
        }

        public DateTime LastItemModifiedDate
        {
            get { return Data.LastItemModifiedDate; }
        }

        public uint Language
        {
            get { return (uint)Data.Language; }
        }

        public bool QuickLaunchEnabled
        {
            get { return Data.QuickLaunchEnabled; }
        }

        /// <summary>As the web application's setting (always on in SharePoint Online).</summary>
        public bool RecycleBinEnabled
        {
            get
            {
                SiteCollection site = Ctx.SiteData;
                WebApplication app = Ctx.World.Farms.SelectMany(f => f.WebApplications).FirstOrDefault(a => a.ContentDatabases.Any(d => d.Sites.Contains(site)));
                return app == null || app.RecycleBinEnabled;
            }
        }

        public bool SyndicationEnabled
        {
            get { return Data.SyndicationEnabled; }
        }

        public bool UIVersionConfigurationEnabled
        {
            get { return Data.UIVersionConfigurationEnabled; }
        }

        /// <summary>4 (the SharePoint 2010 look) on a compatibility-level-14 site, else 15.</summary>
        public int UIVersion
        {
            get { return Ctx.SiteData.CompatibilityLevel == 14 ? 4 : 15; }
        }

        public bool EnableMinimalDownload
        {
            get { return Data.EnableMinimalDownload; }
        }

        public string MasterUrl
        {
            get { return Data.MasterUrl; }
        }

        public string CustomMasterUrl
        {
            get { return Data.CustomMasterUrl; }
        }

        public short Configuration
        {
            get { return (short)Data.Configuration; }
        }

        public FieldCollection Fields
        {
            get { return new FieldCollection(Context, () => Data.Fields.Select(f => new Field(Context, f))); }
        }

        public Folder RootFolder
        {
            get { return new Folder(Context, () => new FolderData { Web = Data, Url = Data.ServerRelativeUrl }); }
        }

        public WebCollection Webs
        {
            get { return new WebCollection(Ctx, () => Data.Webs); }
        }

        public Web ParentWeb
        {
            get { return (Web)ParentScope; }
        }

        public UserCollection SiteUsers
        {
            get { return new UserCollection(Ctx, null); }
        }

        public GroupCollection SiteGroups
        {
            get { return new GroupCollection(Ctx, () => Ctx.SiteData.Groups); }
        }

        public RoleDefinitionCollection RoleDefinitions
        {
            get { return new RoleDefinitionCollection(Ctx); }
        }

        public User CurrentUser
        {
            get { return new User(Context, () => User.Ensure(Ctx, Ctx.LoginName)); }
        }

        /// <summary>The site user with that login, added to the site from the world's accounts when it is not there yet.</summary>
        public User EnsureUser(string logonName)
        {
            var user = new User(Context, () => User.Ensure(Ctx, logonName));
            Ctx.Enqueue(() => user.Resolve());
            return user;
        }

        public void Update()
        {
            // Setters write to the world at once, so Update here only logs the change, whereas in
            // CSOM changes to a web's properties are saved only through Update and ExecuteQuery.
            Ctx.Enqueue(() => LogChange("Web", "Update"));
        }

        public void DeleteObject()
        {
            Ctx.Enqueue(() =>
            {
                Ctx.SiteData.ParentOf(Data).Webs.Remove(Data);
                LogChange("Web", "DeleteObject");
            });
        }
    }

    public class WebCollection : ClientObjectCollection<Web>
    {
        internal WebCollection(ClientContext context, Func<IEnumerable<W.Web>> webs)
            : base(context, () => webs().ToList().Select(w => new Web(context, () => w)))
        {
        }
    }
}
