/*
 * Extension methods on a client-side Site that walk its webs or list its users through the client
 * object model. They log any exception and return null instead of throwing, so callers must check
 * for null.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Microsoft.SharePoint.Client;

namespace SPMP
{
    public static class SiteExtensions
    {
        /// <summary>
        /// Returns the root web first, then every subweb in depth-first order, so a tree root, A,
        /// A1, B yields [root, A, A1, B]. The same retrievals are loaded on every web.
        /// </summary>
        public static List<Web> myAllWebs(this Site site, params Expression<Func<Web, object>>[] retrievals)
        {
            try
            {
                Web rootWeb = site.RootWeb;
                site.Context.Load(rootWeb, retrievals);
                site.Context.ExecuteQuery();
                List<Web> webs = new List<Web> { rootWeb };
                addSubWebs(site.Context, rootWeb, webs, retrievals);
                return webs;
            }
            catch (Exception e)
            {
                SPMP.log("myAllWebs Exception : " + e);
                return null;
            }
        }

        /// <summary>
        /// Same walk without the root web. The root web itself is never loaded with retrievals,
        /// only its Webs collection.
        /// </summary>
        public static List<Web> myAllWebsExcludeSite(this Site site, params Expression<Func<Web, object>>[] retrievals)
        {
            try
            {
                List<Web> webs = new List<Web>();
                addSubWebs(site.Context, site.RootWeb, webs, retrievals);
                return webs;
            }
            catch (Exception e)
            {
                SPMP.log("myAllWebsExcludeSite Exception : " + e);
                return null;
            }
        }

        /// <summary>
        /// Makes one round trip for each web's Webs collection and one for each subweb, so the call
        /// count grows with the number of webs. Recursion depth equals the nesting depth.
        /// </summary>
        private static void addSubWebs(ClientRuntimeContext ctx, Web web, List<Web> webs, Expression<Func<Web, object>>[] retrievals)
        {
            ctx.Load(web.Webs);
            ctx.ExecuteQuery();
            foreach (Web subWeb in web.Webs)
            {
                ctx.Load(subWeb, retrievals);
                ctx.ExecuteQuery();
                webs.Add(subWeb);
                addSubWebs(ctx, subWeb, webs, retrievals);
            }
        }

        /// <summary>
        /// Loads the users of the root web's SiteUsers with the given fields in one round trip.
        /// </summary>
        public static IEnumerable<User> mySiteUsers(this Site site, params Expression<Func<User, object>>[] retrievals)
        {
            try
            {
                IEnumerable<User> users = site.Context.LoadQuery(site.RootWeb.SiteUsers.Include(retrievals));
                site.Context.ExecuteQuery();
                return users;
            }
            catch (Exception e)
            {
                SPMP.log("mySiteUsers Exception : " + e);
                return null;
            }
        }
    }
}
