/*
 * Uses the SharePoint client object model to test tenant admin credentials, list site collections
 * with their change tokens, list OneDrive owners' profiles and read the newest change token of one
 * site. tenantSites pages through the tenant's site properties and serves two callers:
 * siteCollectionsOnline asks for non-personal sites, and getODBUserProfiles asks for personal
 * sites with template "SPSPERS". Change tokens move as plain strings: siteCollectionsOnline pairs
 * the caller's stored token for each URL with the site's current token, and
 * siteCollectionsChangeToken moves a start token forward to the last change found. Two helpers
 * make raw HTTP requests, one for a version header and one for a JSON body. Every method catches
 * its exceptions, logs them, and returns null, false or the exception message instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text.Json;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.UserProfiles;
using Microsoft.Online.SharePoint.TenantAdministration;

namespace SPMP
{
    public partial class SPManagerPlus : SPMP
    {
        /// <summary>
        /// Callers test the returned string rather than catching an exception: the literal
        /// "success" means the tenant object loaded with these credentials, and any other value is
        /// the exception's message.
        /// </summary>
        public static String testConnectionOnline(String adminUrl, String userName, String password)
        {
            try
            {
                ClientContext ctx = getClientContext(adminUrl, userName, password, false, false);
                Tenant tenant = new Tenant(ctx);
                ctx.Load(tenant);
                // Load only queues the request, and no network call happens until ExecuteQuery, so
                // bad credentials or a wrong admin URL only surface here.
                ctx.ExecuteQuery();
                return "success";
            }
            catch (Exception e)
            {
                log("testConnectionOnline Exception : " + e);
                return e.Message;
            }
        }

        public static List<SPMPSiteCollectionUrl> siteCollectionsOnline(String adminUrl, String userName, String password, String changeTokensJson)
        {
            try
            {
                Dictionary<String, String> changeTokens = String.IsNullOrEmpty(changeTokensJson) ? new Dictionary<String, String>()
                    : JsonSerializer.Deserialize<Dictionary<String, String>>(changeTokensJson);
                List<SPMPSiteCollectionUrl> results = new List<SPMPSiteCollectionUrl>();
                List<SiteProperties> sites = new List<SiteProperties>();
                // Personal (OneDrive) sites are excluded and no template filter is passed, so
                // every other site collection the admin context can list is visited.
                if (!tenantSites(getClientContext(adminUrl, userName, password, false, false), PersonalSiteFilter.Exclude, null, sites))
                    return null;
                foreach (SiteProperties siteProperties in sites)
                {
                    String lastChangeToken;
                    // TryGetValue leaves lastChangeToken null when the URL has no entry. The
                    // default string comparer is ordinal and case-sensitive, so the stored URL
                    // must match the tenant's URL exactly.
                    changeTokens.TryGetValue(siteProperties.Url, out lastChangeToken);
                    try
                    {
                        using ClientContext ctx = getClientContext(siteProperties.Url, userName, password, false, false);
                        Site site = ctx.Site;
                        Web rootWeb = site.RootWeb;
                        // Only Id and CurrentChangeToken are requested, and they come back
                        // together with the root web's Created value in the single ExecuteQuery
                        // below.
                        ctx.Load(site, s => s.Id, s => s.CurrentChangeToken);
                        ctx.Load(rootWeb, w => w.Created);
                        ctx.ExecuteQuery();
                        // createdTime is the root web's creation time as DateTime.Ticks, written
                        // as a decimal string of 100-nanosecond intervals since 0001-01-01.
                        results.Add(new SPMPSiteCollectionUrl
                        {
                            siteId = site.Id,
                            siteUrl = siteProperties.Url,
                            createdTime = rootWeb.Created.Ticks.ToString(),
                            lastChangeToken = lastChangeToken,
                            isAlive = true,
                            currentChangeToken = site.CurrentChangeToken.StringValue
                        });
                    }
                    catch (Exception e)
                    {
                        log("siteCollectionsOnline Url " + siteProperties.Url + " Exception : " + e);
                        // A site that cannot be opened still gets a row with isAlive false, and
                        // its old token is carried forward so the caller does not lose it; siteId
                        // and currentChangeToken keep their default values.
                        results.Add(new SPMPSiteCollectionUrl { siteUrl = siteProperties.Url, lastChangeToken = lastChangeToken, isAlive = false });
                    }
                }
                return results;
            }
            catch (Exception e)
            {
                log("siteCollectionsOnline Exception : " + e);
            }
            return null;
        }

        /// <summary>
        /// Appends each page to the caller's list instead of returning a new one. It returns true
        /// only after the last page is read. On failure it returns false, and pages already
        /// appended stay in sites.
        /// </summary>
        public static bool tenantSites(ClientContext ctx, PersonalSiteFilter personalSiteFilter, String template, List<SiteProperties> sites)
        {
            try
            {
                Tenant tenant = new Tenant(ctx);
                // IncludeDetail asks for the full site properties, including Owner, which
                // getODBUserProfiles reads.
                SPOSitePropertiesEnumerableFilter filter = new SPOSitePropertiesEnumerableFilter
                {
                    IncludePersonalSite = personalSiteFilter,
                    IncludeDetail = true,
                    Template = template
                };
                do
                {
                    SPOSitePropertiesEnumerable page = tenant.GetSitePropertiesFromSharePointByFilters(filter);
                    ctx.Load(page);
                    ctx.ExecuteQuery();
                    sites.AddRange(page);
                    // Each call returns one page. NextStartIndexFromSharePoint becomes the next
                    // StartIndex, and the loop ends when the server returns null for it, which
                    // marks the last page.
                    filter.StartIndex = page.NextStartIndexFromSharePoint;
                } while (filter.StartIndex != null);
                return true;
            }
            catch (Exception e)
            {
                log("tenantSites Exception : " + e);
            }
            return false;
        }

        /// <summary>
        /// Lists personal sites with template "SPSPERS", then asks PeopleManager on the same admin
        /// context for each site owner's profile. That costs one round trip per OneDrive. The catch
        /// sits outside the loop, so one failed lookup discards all profiles and returns null.
        /// </summary>
        public static List<ODBUserProfile> getODBUserProfiles(String adminUrl, String userName, String password)
        {
            try
            {
                List<ODBUserProfile> results = new List<ODBUserProfile>();
                ClientContext ctx = getClientContext(adminUrl, userName, password, false, false);
                PeopleManager peopleManager = new PeopleManager(ctx);
                List<SiteProperties> oneDrives = new List<SiteProperties>();
                if (!tenantSites(ctx, PersonalSiteFilter.Include, "SPSPERS", oneDrives))
                    return null;
                foreach (SiteProperties oneDrive in oneDrives)
                {
                    PersonProperties profile = peopleManager.GetPropertiesFor(oneDrive.Owner);
                    ctx.Load(profile, p => p.AccountName, p => p.DisplayName, p => p.Email, p => p.PersonalUrl);
                    ctx.ExecuteQuery();
                    results.Add(new ODBUserProfile
                    {
                        accountName = profile.AccountName,
                        displayName = profile.DisplayName,
                        email = profile.Email,
                        personalUrl = profile.PersonalUrl
                    });
                }
                return results;
            }
            catch (Exception e)
            {
                log("getODBUserProfiles Exception : " + e);
            }
            return null;
        }

        /// <summary>
        /// Builds ChangeQuery(true, true), which selects all change types and all object types,
        /// starting after startChangeToken. It returns the token of the last change in the returned
        /// collection, or the start token unchanged when there are no changes, or null on failure.
        /// Example: starting at T1 with changes carrying T2 and T3 gives T3.
        /// </summary>
        public static String siteCollectionsChangeToken(String farmId, String siteUrl, String userName, String password, String startChangeToken, Boolean isOnpremise)
        {
            try
            {
                ClientContext ctx = getClientContext(siteUrl, userName, password, false, isOnpremise);
                ChangeQuery cq = new ChangeQuery(true, true);
                ChangeToken startToken = new ChangeToken();
                startToken.StringValue = startChangeToken;
                cq.ChangeTokenStart = startToken;
                ChangeCollection changes = ctx.Site.GetChanges(cq);
                ctx.Load(changes);
                ctx.ExecuteQuery();
                if (changes.Count > 0)
                    return changes[changes.Count - 1].ChangeToken.StringValue;
                return startChangeToken;
            }
            catch (Exception e)
            {
                log("siteCollectionsChangeToken Site Url " + siteUrl + " Exception : " + e);
            }
            return null;
        }

        public static String onlineSiteCollectionsChangeToken(String adminUrl, String siteUrl, String userName, String password, String startChangeToken)
        {
            try
            {
                // Always uses the online form: no farm id and isOnpremise false.
                return siteCollectionsChangeToken(null, siteUrl, userName, password, startChangeToken, false);
            }
            catch (Exception e)
            {
                log("onlineSiteCollectionsChangeToken Exception : " + e);
            }
            return null;
        }

        /// <summary>
        /// Sends an unauthenticated GET. A WebException such as a 401 usually still carries the
        /// server's response, and its headers are read the same way. A missing header gives null.
        /// An exception with no response makes response null, and the header read then throws into
        /// the outer catch.
        /// </summary>
        public static String getSharePointVersion(String siteUrl)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(siteUrl);
                WebResponse response;
                try
                {
                    response = request.GetResponse();
                }
                catch (WebException we)
                {
                    response = we.Response;
                }
                using (response)
                    return response.Headers["MicrosoftSharePointTeamServices"];
            }
            catch (Exception e)
            {
                log("getSharePointVersion Exception : " + e);
            }
            return null;
        }

        public static String doWebRequestCall(String requestUrl, String userName, String password)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(requestUrl);
                // The password is converted to a SecureString for SharePointOnlineCredentials,
                // which performs the sign-in for this request.
                request.Credentials = new SharePointOnlineCredentials(userName, stringToSecureString(password));
                request.Headers.Add("X-FORMS_BASED_AUTH_ACCEPTED", "f");
                // Verbose OData makes the server return JSON with the payload wrapped in a "d"
                // object. The whole body is returned as one string, and any non-success status
                // throws and gives null.
                request.Accept = "application/json;odata=verbose";
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                    return reader.ReadToEnd();
            }
            catch (Exception e)
            {
                log("doWebRequestCall Exception : " + e);
            }
            return null;
        }
    }
}
