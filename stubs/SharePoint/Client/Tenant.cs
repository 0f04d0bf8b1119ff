// Stand-in for CSOM's tenant administration (Microsoft.Online.SharePoint.TenantAdministration) and
// user profiles (Microsoft.SharePoint.Client.UserProfiles), over the SharePoint Online tenants of the
// stand-in's world. A context on a tenant's admin URL reaches the tenant (the admin site is one of
// the tenant's site collections, as in SharePoint Online, but is not listed among them).
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;
using SharePointWorld;
using W = SharePointWorld;

namespace Microsoft.Online.SharePoint.TenantAdministration
{
    public enum PersonalSiteFilter
    {
        Include = 1,
        Exclude = 2,
    }

    public class Tenant : ClientObject<W.Tenant>
    {
        public Tenant(ClientRuntimeContext context) : base(context, () => context.World.FindTenantByAdminUrl(context.Url))
        {
        }

        /// <summary>
        /// StartIndex and IncludeDetail are never read, so every call returns the same full list,
        /// whereas CSOM uses StartIndex to fetch the next page of sites.
        /// </summary>
        public SPOSitePropertiesEnumerable GetSitePropertiesFromSharePointByFilters(SPOSitePropertiesEnumerableFilter speFilter)
        {
            return new SPOSitePropertiesEnumerable(Context, () => Data.Sites
                .Where(s => W.World.Normalize(s.Url) != W.World.Normalize(Data.AdminUrl))
                .Where(s => speFilter.IncludePersonalSite == PersonalSiteFilter.Include || !s.IsOneDrive)
                .Select(s => new SiteProperties(Context, () => s))
                .Where(p => string.IsNullOrEmpty(speFilter.Template) || p.Template.StartsWith(speFilter.Template, StringComparison.OrdinalIgnoreCase)));
        }
    }

    public class SPOSitePropertiesEnumerableFilter
    {
        public PersonalSiteFilter IncludePersonalSite { get; set; }
        public bool IncludeDetail { get; set; }
        public string Template { get; set; }
        public string StartIndex { get; set; }
    }

    /// <summary>One page of site properties: all of them (no next page).</summary>
    public class SPOSitePropertiesEnumerable : ClientObjectCollection<SiteProperties>
    {
        internal SPOSitePropertiesEnumerable(ClientRuntimeContext context, Func<IEnumerable<SiteProperties>> sites) : base(context, sites)
        {
        }

        public string NextStartIndexFromSharePoint
        {
            get { return null; }
        }
    }

    public class SiteProperties : ClientObject<SiteCollection>
    {
        internal SiteProperties(ClientRuntimeContext context, Func<SiteCollection> resolver) : base(context, resolver)
        {
        }

        public string Url
        {
            get { return Data.Url; }
        }

        public string Owner
        {
            get { return W.World.StripClaims(Data.OwnerLogin); }
        }

        /// <summary>The root web's template with its configuration, e.g. STS#0.</summary>
        public string Template
        {
            get { return Data.RootWeb.WebTemplate.Contains("#") ? Data.RootWeb.WebTemplate : Data.RootWeb.WebTemplate + "#0"; }
        }
    }
}

namespace Microsoft.SharePoint.Client.UserProfiles
{
    public class PeopleManager : ClientObject<W.Tenant>
    {
        public PeopleManager(ClientRuntimeContext context)
            : base(context, () => context.World.FindTenantByAdminUrl(context.Url) ?? context.World.TenantOf(context.World.FindSite(context.Url)))
        {
        }

        public PersonProperties GetPropertiesFor(string accountName)
        {
            return new PersonProperties(Context, () => Data.Profiles.FirstOrDefault(p =>
                string.Equals(W.World.StripClaims(p.AccountName), W.World.StripClaims(accountName), StringComparison.OrdinalIgnoreCase)));
        }
    }

    public class PersonProperties : ClientObject<UserProfile>
    {
        internal PersonProperties(ClientRuntimeContext context, Func<UserProfile> resolver) : base(context, resolver)
        {
        }

        internal override string NotFoundMessage
        {
            get { return "User Profile Error 1000: User Not Found: Could not load profile data from the database."; }
        }

        public string AccountName
        {
            get { return Data.AccountName; }
        }

        public string DisplayName
        {
            get { return Data.DisplayName; }
        }

        public string Email
        {
            get { return Data.Email; }
        }

        public string PersonalUrl
        {
            get { return Data.PersonalUrl; }
        }
    }
}
