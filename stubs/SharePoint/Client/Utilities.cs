// Stand-in for CSOM's Microsoft.SharePoint.Client.Utilities: the people picker search over the site's
// users and groups and the world's accounts.
using System;
using System.Collections.Generic;
using System.Linq;
using SharePointWorld;

namespace Microsoft.SharePoint.Client.Utilities
{
    [Flags]
    public enum PrincipalType
    {
        User = 1,
        DistributionList = 2,
        SecurityGroup = 4,
        SharePointGroup = 8,
        All = 15,
    }

    [Flags]
    public enum PrincipalSource
    {
        UserInfoList = 1,
        Windows = 2,
        MembershipProvider = 4,
        All = 15,
    }

    public class PrincipalInfo
    {
        public int PrincipalId { get; set; }
        public string LoginName { get; set; }
        public string DisplayName { get; set; }
        public string Email { get; set; }
        public PrincipalType PrincipalType { get; set; }
    }

    public static class Utility
    {
        /// <summary>Site users and groups, and accounts of the site's kind (DOMAIN\user on premises, user@domain online) that the site lacks, whose name, login or e-mail contains the input; PrincipalId -1 for an account the site lacks.</summary>
        public static IList<PrincipalInfo> SearchPrincipals(ClientRuntimeContext context, Web web, string input, PrincipalType scopes, PrincipalSource sources, UserCollection usersContainer, int maxCount)
        {
            var results = new List<PrincipalInfo>();
            // The web and usersContainer arguments are never read, and the search always covers
            // the context's site collection, whereas CSOM searches within the web that is passed
            // in.
            context.Enqueue(() =>
            {
                ClientContext ctx = (ClientContext)context;
                SiteCollection site = ctx.SiteData;
                bool online = ctx.World.TenantOf(site) != null;
                Func<string, bool> match = s => s != null && s.IndexOf(input, StringComparison.OrdinalIgnoreCase) >= 0;
                var found = new List<PrincipalInfo>();
                if ((sources & PrincipalSource.UserInfoList) != 0)
                {
                    found.AddRange(site.Users.Where(u => (scopes & (PrincipalType)u.PrincipalType) != 0 && (match(u.Title) || match(u.LoginName) || match(u.Email)))
                        .Select(u => new PrincipalInfo { PrincipalId = u.Id, LoginName = u.LoginName, DisplayName = u.Title, Email = u.Email, PrincipalType = (PrincipalType)u.PrincipalType }));
                    if ((scopes & PrincipalType.SharePointGroup) != 0)
                        found.AddRange(site.Groups.Where(g => match(g.Title))
                            .Select(g => new PrincipalInfo { PrincipalId = g.Id, LoginName = g.Title, DisplayName = g.Title, PrincipalType = PrincipalType.SharePointGroup }));
                }
                // Directory accounts come back only as users, so scopes that ask only for groups
                // find nothing outside the site, unlike a real people picker, which can also
                // return directory groups.
                if ((sources & (PrincipalSource.Windows | PrincipalSource.MembershipProvider)) != 0 && (scopes & PrincipalType.User) != 0)
                    found.AddRange(ctx.World.Accounts.Where(a => a.LoginName.Contains("@") == online && site.FindUser(a.LoginName) == null
                            && (match(a.Title) || match(a.LoginName) || match(a.Email)))
                        .Select(a => new PrincipalInfo { PrincipalId = -1, LoginName = a.LoginName, DisplayName = a.Title, Email = a.Email, PrincipalType = PrincipalType.User }));
                results.AddRange(found.Take(maxCount));
            });
            return results;
        }
    }
}
