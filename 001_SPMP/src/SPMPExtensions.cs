/*
 * Resolves SharePoint site groups and users, attaches credentials to a ClientContext for
 * on-premise or online sites, and collects per-site statistics. siteInformationHelper ties these
 * together: it builds a context, sets credentials through sharepointOnPremise or sharepointOnline,
 * has siteCountHelper append one SiteCountHelper per web, sums them with totalCount, then loads
 * site properties and appends one SPMPSite to the caller's list. Version strings pick the group
 * lookup path through isSharePoint2010, and checkIsOnPremise maps a version string to an
 * on-premise flag. Most methods catch exceptions, log them and return null, false or a sentinel
 * value instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.UserProfiles;

namespace SPMP
{
    public partial class SPManagerPlus : SPMP
    {     
        /// <summary>
        /// On the 2010 path the group is found by querying titles, and the first match's Id is
        /// passed to GetById without another ExecuteQuery. If no title matches, FirstOrDefault
        /// yields null, reading Id throws, and the catch logs and returns null. On other versions
        /// GetByName is used, and a missing name surfaces as an exception from ExecuteQuery, which
        /// also yields null.
        /// </summary>
        public static Group getSharePointGroup(ClientContext context, string sharePointGroupName, string version)
        {
            Group sharePointGroup = null; 
            try
            {
                if (isSharePoint2010(version))
                {
                    var groups = context.LoadQuery(context.Web.SiteGroups
                            .Where(g => g.Title == sharePointGroupName)
                            .Include(g => g.Title, g => g.LoginName, g => g.Id)
                            );

                    context.ExecuteQuery();
                    sharePointGroup = context.Web.SiteGroups.GetById(groups.FirstOrDefault().Id);
                }
                else
                {
                                        
                    sharePointGroup = context.Web.SiteGroups.GetByName(sharePointGroupName);
                    context.Load(sharePointGroup, gp => gp.LoginName, gp => gp.Title, gp => gp.Id);
                    context.ExecuteQuery();
                }
                return sharePointGroup;
            }
            catch (Exception ex)
            {
                log_mgmt("GetSharePointGroup Exception : " + ex.Message + "stack trace -" + ex.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Reports existence purely by whether the lookup completes without throwing: true when a
        /// group was resolved, false when the 2010 query found no match or the by-name load failed.
        /// </summary>
        public static bool isSharePointGroupAvailable(ClientContext context, string sharePointGroupName, string version)
        {
            Group sharePointGroup = null;
            try
            {
                if (isSharePoint2010(version))
                {
                    var groups = context.LoadQuery(context.Web.SiteGroups.Where(g => g.Title == sharePointGroupName));
                    context.ExecuteQuery();
                    sharePointGroup = context.Web.SiteGroups.GetById(groups.FirstOrDefault().Id);
                }
                else
                {
                    sharePointGroup = context.Web.SiteGroups.GetByName(sharePointGroupName);
                    context.Load(sharePointGroup, gp => gp.LoginName, gp => gp.Title, gp => gp.Id);
                    context.ExecuteQuery();
                }
                return true;
            }
            catch (Exception ex)
            {
                log_mgmt("GetSharePointGroup Exception : " + ex.Message + "stack trace -" + ex.StackTrace);
                return false;
            }
        }
        public static User getSiteUser(ClientContext context, string userLoginName, string version)
        {
            try
            {
                // EnsureUser resolves the login against the web and adds the user to the site if
                // not already present, so this call can change the site as well as read from it.
                User user = context.Web.EnsureUser(userLoginName);
                context.Load(user, ur => ur.Id, ur => ur.LoginName, ur => ur.Title);
                context.ExecuteQuery();
                return user;
            }
            catch (Exception ex)
            {
                log_mgmt("GetSiteUser Exception : " + ex.Message + "stack trace -" + ex.StackTrace);
                return null;
            }
        }
        public static double getCurrentTime()
        {
            try
            {
                return ConvertToMilliseconds(DateTime.Now);
            }
            catch (Exception)
            {
                log_mgmt("Exception in getCurrentTime");
                // double.MinValue marks a failed read, so callers can tell it apart from any real
                // timestamp.
                return double.MinValue;
            }
        }
        public static bool isSharePoint2010(string version)
        {
            // Comparison is exact and case-sensitive, so "SP2010" is not treated as 2010, and a
            // null version throws.
            return version.Equals("sp2010") || version.Equals("site_14");
        }
        public static bool checkIsOnPremise(string version)
        {
            // Every value except exactly "online" or "onlinesite" counts as on-premise, including
            // unrecognised strings.
            return !(version.Equals("online") || version.Equals("onlinesite"));
        }
        public static ClientContext sharepointOnPremise(ClientContext client, CredentialSharePoint c, bool isServerSide)
        {
            try
            {
                // When running server-side the context keeps whatever credentials it already had;
                // otherwise the stored user name is split into user and domain parts for a Windows
                // NetworkCredential.
                if (!isServerSide)
                    client.Credentials = new System.Net.NetworkCredential(SPMP.getUserAlone(c.getUserName()), SPMP.stringToSecureString(c.getPassword()), SPMP.getDomainAlone(c.getUserName()));
                return client;
            }
            catch (Exception ex)
            {
                log("sharepointOnPremise Exception \n Message : " + ex.Message + " \n Stacktrace : " + ex.StackTrace);
            }
            return null;
        }
        public static ClientContext sharepointOnline(ClientContext client, CredentialSharePoint c)
        {
            try
            {
                // Online credentials take the full user name as given, with the password converted
                // to a SecureString. On failure null is returned, which makes later use of the
                // context in siteInformationHelper throw inside its own try.
                client.Credentials = new SharePointOnlineCredentials(c.getUserName(), SPMP.stringToSecureString(c.getPassword()));
                return client;
            }
            catch (Exception ex)
            {
                log("sharepointOnline Exception \n Message : " + ex.Message + " \n Stacktrace : " + ex.StackTrace);
            }
            return null;
        }
        public static void siteCountHelper(ClientContext ctx, List<SiteCountHelper> results, bool isOnPremise,bool isServerSide)
        {
            try
            {
                // Each web returned by myAllWebs is expected to have its Lists loaded, since the
                // counts below read them without further queries.
                List<Web> allWebs = ctx.Site.myAllWebs(w => w.Lists);
                foreach (Web mWeb in allWebs)
                {
                    // Hidden lists are excluded from both counts, and every non-library base type
                    // counts as a list.
                    var nonDocumentLibraries = mWeb.Lists.Where(l => l.BaseType != BaseType.DocumentLibrary && l.Hidden == false);
                    var documentLibraries = mWeb.Lists.Where(l => l.BaseType == BaseType.DocumentLibrary && l.Hidden == false);

                    // Each web contributes a websCount of 1, so summing entries gives the number
                    // of webs. If an exception stops the loop, entries already added stay in
                    // results.
                    SiteCountHelper r = new SiteCountHelper()
                    {
                        websCount = 1,
                        listsCount = nonDocumentLibraries.Count(),
                        documentLibrariesCount = documentLibraries.Count()
                    };
                    results.Add(r);
                }
            }
            catch (Exception ex)
            {
                log("siteCountHelper Exception : " + ex);
            }
        }
        /// <summary>
        /// For entries {webs 1, lists 3, libraries 2} and {1, 5, 0} the result is {2, 8, 2}; an
        /// empty list gives all zeros.
        /// </summary>
        public static SiteCountHelper totalCount(List<SiteCountHelper> res)
        {
            int sumWebs = 0, sumDocumentLibraries = 0, sumLists = 0;
            foreach (SiteCountHelper r in res)
            {
                sumWebs += r.websCount;
                sumLists += r.listsCount; 
                sumDocumentLibraries += r.documentLibrariesCount;
            }
            SiteCountHelper result = new SiteCountHelper()
            {
                websCount = sumWebs,
                listsCount = sumLists,
                documentLibrariesCount = sumDocumentLibraries,
            };
            return result;
        }
        public static bool siteInformationHelper(string siteUrl, string contentDatabaseId, string webAppId, string farmId,
                CredentialSharePoint c, List<SPMPSite> results, bool isOnPremise,bool isServerSide)
        {
            try
            {
                ClientContext ctx = new ClientContext(siteUrl);
                if (isOnPremise)
                    ctx = sharepointOnPremise(ctx, c,isServerSide);
                else
                    ctx = sharepointOnline(ctx, c);

                List<SiteCountHelper> res = new List<SiteCountHelper>();
                // Counting runs first with its own queries, before any site properties are loaded
                // on this context.
                siteCountHelper(ctx, res,isOnPremise,isServerSide);
                SiteCountHelper counts = totalCount(res);

                String owner = "";
                Site s = ctx.Site;
                ctx.Load(s, st => st.Id, st => st.ReadOnly, st => st.RootWeb,  st => st.Usage);
                ctx.ExecuteQuery();
                // Owner is loaded in a second round trip only for writable sites; read-only sites
                // keep an empty owner string.
                if (!s.ReadOnly)
                {
                    ctx.Load(s, st => st.Owner);
                    ctx.ExecuteQuery();
                    owner = SPMPCommonFunctions.toString(s.Owner.Title);
                }

                SPMPSite eSite = new SPMPSite()
                {
                    id = SPMPCommonFunctions.toGuid(s.Id),
                    contentDatabaseId = contentDatabaseId,
                    webApplicationId = webAppId,
                    farmId = farmId,
                    owner = owner,
                    isReadOnly = SPMPCommonFunctions.toBoolean(s.ReadOnly),
                    requiredDesignerVersion = SPMPCommonFunctions.toString(null),
                    title = SPMPCommonFunctions.toString(s.RootWeb.Title),
                    createdDateAndTime = ConvertToMilliseconds(s.RootWeb.Created),
                    url = siteUrl,
                    storageSize = SPMPCommonFunctions.toLong(s.Usage.Storage),
                    websCount = SPMPCommonFunctions.toInt(counts.websCount),
                    listsCount = SPMPCommonFunctions.toInt(counts.listsCount),
                    documentLibrariesCount = SPMPCommonFunctions.toInt(counts.documentLibrariesCount),
                    isOnPremise = isOnPremise
                };

                // Exactly one SPMPSite is appended on success; any exception leaves results
                // untouched and returns false.
                results.Add(eSite);
                return true;

            }catch(Exception e){
                log("siteInformation Url "+siteUrl+" Exception : " + e);
                return false; 
            }
        }
        public static string removeLastSlash(string url)
        {
            // Removes one trailing slash at most: "a/b/" becomes "a/b", "a//" becomes "a/", and
            // strings without a final slash come back unchanged.
            int index = url.LastIndexOf('/');
            if (index >= 0 && url.Length == index+1)
            {
                url = url.Substring(0, index);
            }
            return url;
        }
    }

}
