/*
 * Reads user permissions, role membership, one day of web activity and basic facts about a site
 * collection through the SharePoint client object model. Properties are only filled after a round
 * trip, so each method loads what it needs and calls ExecuteQuery before reading it.
 * userPermissions2010 builds its records from mySiteUsers, myGetUserEffectivePermissions and
 * listToBasePermissionsConverter. isSiteUrl picks isSiteUrl2010 or isSiteUrl2013 by the level
 * string that testSiteCollectionConnection returns. Every method catches its own exceptions and
 * logs or prints them, ending with null, a fallback value or the message text instead of
 * rethrowing.
 */
using Microsoft.SharePoint.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Microsoft.SharePoint.Client.Utilities;
using Microsoft.Win32;

namespace SPMP
{
    public partial class SPManagerPlus : SPMP
    {   
        /// <summary>
        /// Adds one SPMPUserPermissions to the caller's results list for each role assignment on
        /// the web at siteUrl whose member is a single user. The content database, web application
        /// and farm ids are copied into each record unchanged. Because results is filled as the
        /// loop runs, an exception partway through keeps the records already added, and the failure
        /// is only logged.
        /// </summary>
        public static void userPermissions2010(string siteUrl,string contentDatabaseId,string webAppId,string farmId, CredentialSharePoint c, List<SPMPUserPermissions> results,bool isOnPremise,bool isServerSide)
        {
            try
            {
                var context = new ClientContext(siteUrl);
                // The on-premise or online helper sets up authentication and returns the context
                // that is used from here on.
                if (isOnPremise)
                    context = sharepointOnPremise(context, c,isServerSide);
                else
                    context = sharepointOnline(context, c);

                // Disposes whichever context the credential helper returned.
                using (context)
                {
                    var web = context.Web;
                    Site site = context.Site;
                    context.Load(site, s => s.Id);

                    // mySiteUsers runs its own ExecuteQuery calls on this context before the web
                    // properties below are requested. If it returns null, the Where call throws,
                    // and the outer catch logs it.
                    var siteUsers = mySiteUsers(context).Where(u => u.PrincipalType == PrincipalType.User);
                    context.Load(web, w => w.Id, w => w.Title, w => w.ServerRelativeUrl);
                    // One round trip fills the site Id and the web Id, Title and
                    // ServerRelativeUrl, which every record below reads.
                    context.ExecuteQuery();

                    RoleAssignmentCollection roleAssignments = context.Web.RoleAssignments;
                    context.Load(roleAssignments);
                    context.ExecuteQuery();
                    string serverUrl = new Uri(siteUrl).GetLeftPart(UriPartial.Authority);
                    foreach (RoleAssignment roleAssignment in roleAssignments)
                    {
                        // Member and bindings are not loaded with the collection, so each
                        // assignment costs one more request: N assignments mean N extra round
                        // trips.
                        context.Load(roleAssignment, r => r.Member, r => r.RoleDefinitionBindings);
                        context.ExecuteQuery();

                        // Groups and other principal types are skipped. Rights a user holds only
                        // through a SharePoint group therefore produce no record here.
                        if (roleAssignment.Member.PrincipalType == Microsoft.SharePoint.Client.Utilities.PrincipalType.User)
                        {
                            SPMPUserPermissions sps = new SPMPUserPermissions();
                            sps.setId(web.Id);
                            sps.setTitle(web.Title);
                            sps.setsiteId(site.Id);
                            sps.setContentDatabaseId(contentDatabaseId);
                            sps.setWebApplicationId(webAppId);
                            sps.setFarmId(farmId);
                            sps.setUserLoginName(roleAssignment.Member.LoginName);
                            sps.setUserTitle(roleAssignment.Member.Title);
                            // Bindings are turned into a deduplicated list of PermissionKind
                            // flags, then into a BasePermissions mask, then passed to
                            // SPMP.basePermissions for the stored encoding.
                            sps.setUserPermissionEncoding(SPMP.basePermissions(listToBasePermissionsConverter(myGetUserEffectivePermissions(roleAssignment.RoleDefinitionBindings))));
                            sps.setOnPremise(isOnPremise);
                            sps.setUrl(serverUrl + web.ServerRelativeUrl);

                            results.Add(sps);
                        }
                    }
                }

            }
            catch (Exception e)
            {
                SPMP.log("userPermissions2010 Url " + siteUrl + "   Exception: " + e);
            }
        }



        // Convert list to BasePermissions
        public static BasePermissions listToBasePermissionsConverter(List<PermissionKind> list)
        {
            // Sets one flag per list entry, and setting the same kind twice leaves the mask
            // unchanged. An empty list gives an empty mask, while a null list throws in the
            // foreach and ends in the logged null return.
            try
            {
                BasePermissions permissions = new BasePermissions();
                foreach (PermissionKind listItem in list)
                {
                    permissions.Set(listItem);
                }
                return permissions;
                
            }
            catch (Exception e) { SPMP.log("listToBasePermissionsConverter Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace); }
            return null;
        }





        /// <summary>
        /// For every role definition in the bindings, tests each PermissionKind value against
        /// role.BasePermissions and merges the hits. Union drops duplicates, so a right granted by
        /// two roles appears once. An empty binding collection yields an empty list. The bindings
        /// must already be loaded, which userPermissions2010 does before calling.
        /// </summary>
        public static List<Microsoft.SharePoint.Client.PermissionKind> myGetUserEffectivePermissions(RoleDefinitionBindingCollection roles)
        {
            try
            {
                var permLevelList = new List<Microsoft.SharePoint.Client.PermissionKind>();
                foreach (RoleDefinition role in roles)
                {
                    string[] permLevelArray = Enum.GetNames(typeof(PermissionKind));
                    // Enum names are parsed back to values, so each enum member is tested once per
                    // role.
                    permLevelList = permLevelList.Union(permLevelArray.Select(permLevelName => (Microsoft.SharePoint.Client.PermissionKind)Enum.Parse(typeof(PermissionKind), permLevelName)).Where(plk => role.BasePermissions.Has(plk))).ToList();
                }
                return permLevelList;
            }
            catch (Exception e)
            {
                SPMP.log("myGetUserEffectivePermissions Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace);
            }
            return null;
        }


        /// <summary>
        /// Collects the users of every site group, with one ExecuteQuery per group, then collapses
        /// repeats. Users who belong to no site group are not returned.
        /// </summary>
        public static IEnumerable<User> mySiteUsers(ClientContext c)
        {  try
            {
                var users = new List<User>();
                {
                    GroupCollection groups = c.Web.SiteGroups;

                    c.Load(groups);
                    c.ExecuteQuery();
                    foreach (Group group in groups)
                    {
                        c.Load(group, grp => grp.Users);
                        c.ExecuteQuery();
                        foreach (User user in group.Users)
                        {
                            users.Add(user);
                        }
                    }
                }
                // A user in several groups appears several times in users. Grouping by Id keeps
                // the first User object met. The query is deferred, so it runs when the caller
                // enumerates it.
                var dedupe = from u in users
                             group u by u.Id into y
                             select y.First();

                return dedupe;
            }
            catch (Exception e) { SPMP.log("mySiteUsers Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace); }
            return null;
        }

        /// <summary>
        /// Get list of user for every permission level
        /// </summary>
        /// <param name="c"></param>
        public static void roleHelper(ClientContext c)
        {
            try
            {
                // Every RoleType name is parsed back to its value and handled in turn.
                // usersByRoleType2013 catches its own errors, so one failing type does not stop
                // the loop.
                string[] roleTypes = Enum.GetNames(typeof(RoleType));
                foreach (var roleType in roleTypes)
                {
                    usersByRoleType2013(c, (RoleType)Enum.Parse(typeof(RoleType), roleType));
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }




        // Only code for user, basic info exist. no unique permssion or inheritance
        public static void usersByRoleType2013(ClientContext ctx, RoleType type)
        {
            // Prints the login names of site users whose effective rights include every flag of
            // the given role type's definition.
            try
            {
                {
                    var roleDef = ctx.Web.RoleDefinitions.GetByType(type);
                    ctx.Load(roleDef);
                    ctx.ExecuteQuery();
                    string[] permLevelArray = Enum.GetNames(typeof(PermissionKind));
                    var permLevelList = permLevelArray.Select(permLevelName => (Microsoft.SharePoint.Client.PermissionKind)Enum.Parse(typeof(PermissionKind), permLevelName))
                                    .Where(plk => roleDef.BasePermissions.Has(plk)).ToList();

                    // Only principals of type User are fetched; the filter is part of the query
                    // sent to the server.
                    var users = ctx.LoadQuery(ctx.Web.SiteUsers.Where(u => u.PrincipalType == Microsoft.SharePoint.Client.Utilities.PrincipalType.User));
                    ctx.ExecuteQuery();
                    // GetUserEffectivePermissions returns an unfilled ClientResult for each user.
                    // All of them are filled by the single ExecuteQuery that follows, so the whole
                    // batch costs one request.
                    var usersPermissions = users.ToDictionary(user => user,
                                                              user => ctx.Web.GetUserEffectivePermissions(user.LoginName));
                    ctx.ExecuteQuery();


                    var userList = new List<User>();
                    foreach (var kv in usersPermissions)
                    {
                        var user = kv.Key;
                        // kv.Value.Value is only valid after the ExecuteQuery above.
                        var userEffectivePermissions = kv.Value.Value;
                        // All returns true on an empty list, so a role with no flags lists every
                        // user. A role needing ViewListItems and Open excludes a user who holds
                        // only ViewListItems.
                        bool hasPermissionForQuery = permLevelList.All(userEffectivePermissions.Has);
                        if (hasPermissionForQuery)
                        {
                            userList.Add(user);
                        }
                    }
                    Console.WriteLine("================Role Type " + type);
                    foreach (User us in userList)
                    {
                        Console.WriteLine(us.LoginName);
                    }
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }






        /// <summary>
        /// Check web activity by checking : how many webs created between time from and to, how many webs has unique permission (and created on the same time or don't ?) ,
        /// How many webs deleted on the same range.
        /// Newly created sites based on created date
        /// How many sites are deleted
        /// Unique permission sites based on lastitemModifiedDate
        /// </summary>
        public static string SharePointSiteActivities(string siteCollecionUrl, int startDay, int startMonth, int startYear, string userName, string password, string version, bool isServerSide)
        {
            // Returns "created;modified;deleted" web counts for the single day that starts at the
            // given date, for example "3;5;1".
            try
            {
                // An impossible date, such as day 31 in a 30-day month, throws here, and the
                // method returns null.
                DateTime from = new DateTime(startYear, startMonth, startDay);
                // Created and LastItemModifiedDate use strict bounds, so a web stamped exactly at
                // the starting midnight is not counted. Recycle bin dates use inclusive bounds.
                DateTime to = from.AddDays(1);
                var context = new ClientContext(siteCollecionUrl);
                // Server-side calls leave the context's default credentials in place.
                if (!isServerSide)
                {
                    // Any version string other than "online" is treated as on-premise and uses a
                    // domain credential split from userName.
                    if (!"online".Equals(version))
                    {
                        NetworkCredential c = new NetworkCredential(getUserAlone(userName), stringToSecureString(password), getDomainAlone(userName));
                        context.Credentials = c;
                    }
                    else
                        context.Credentials = new SharePointOnlineCredentials(userName, stringToSecureString(password));
                }

                using (context)
                {

                    var siteCollection = context.Site;

                    var newlyCreated = from p in context.Site.myAllWebs(t => t.Created) where p.Created > @from && p.Created < to select p;
                    var uniquePermissioned = from p in  context.Site.myAllWebs(t => t.LastItemModifiedDate) where p.LastItemModifiedDate > @from && p.LastItemModifiedDate < to select p;
                    // Only deleted webs are selected, filtered on the server. The collection is
                    // filled by the ExecuteQuery that follows.
                    var recycledBin = context.LoadQuery(siteCollection.RecycleBin.Where(t => t.ItemType == RecycleBinItemType.Web && t.DeletedDate >= from && t.DeletedDate <= to));

                    context.ExecuteQuery();
                    var str = new StringBuilder();

                    str.Append(newlyCreated.Count()+";"+uniquePermissioned.Count()+ ";" + recycledBin.Count());
                    return str.ToString();
                }
            }
            catch (Exception e) { SPMP.log("SharePointSiteActivities Exception " + e); }
            return null;
        }

        /// <summary>
        /// Returns the site collection's CompatibilityLevel as text, for example "15". If the
        /// property is unknown on the server, it returns "14". On any other failure it returns the
        /// exception message, so callers get either a level or error text.
        /// </summary>
        public static String testSiteCollectionConnection(string SiteCollectionUrl, String userName, String password)
        {
            try
            {
                SPMP.log("Entered testSiteCollectionConnection to test connection for : " + SiteCollectionUrl+" Username "+userName);
                using ClientContext c = new ClientContext(SiteCollectionUrl);
                c.Credentials = new NetworkCredential(getUserAlone(userName), password, getDomainAlone(userName));
                
                Microsoft.SharePoint.Client.Site site = c.Site;
                c.Load(site, s => s.CompatibilityLevel); 
                c.ExecuteQuery();
                return site.CompatibilityLevel.ToString();
            }
            catch (Exception ex)
            {
                SPMP.log("SPMPSiteCollectionConfiguration testSiteCollectionConnection Exception : "+ex);
                // The level is inferred from the error text, because the property itself could not
                // be read.
                if (ex.Message.Contains("\"CompatibilityLevel\" does not exist"))
                {
                    SPMP.log("Compatibility Level property does not exists..hence SharePoint 2010 site collection ");
                     return "14";
                }
                return ex.Message;
            }
        }

        /// <summary>
        /// Defaults to true. A level other than "14" or "15" skips both checks and returns true. A
        /// null level throws at Equals and also returns true.
        /// </summary>
        public static Boolean isSiteUrl(string SiteCollectionUrl, String userName, String password, String compatibilityLevel)
        {
            bool isSite=true;
            try
            {
                 SPMP.log("Entered isSiteURL to check if it is a Site or SiteCollection "+ SiteCollectionUrl+", compatibility level is: "+ compatibilityLevel);
                ClientContext c = new ClientContext(SiteCollectionUrl);
                c.Credentials = new NetworkCredential(getUserAlone(userName), password, getDomainAlone(userName));
                if (compatibilityLevel.Equals("14"))
                {
                    isSite= isSiteUrl2010(c);
                }
                else if (compatibilityLevel.Equals("15"))
                {
                    isSite=isSiteUrl2013(c);
                }
                 SPMP.log("Is " + SiteCollectionUrl+" a site :"+isSite);
                return isSite;
            }
            catch(Exception e)
            {
                SPMP.log("isSiteURL Exception: " + e);
                return isSite;
            }
        }

        /// <summary>
        /// Returns true only when the web's ParentWeb loads and its Title can be read without an
        /// exception. Any failure in loading or reading gives false.
        /// </summary>
        public static Boolean isSiteUrl2013(ClientContext c)
        { 
        
            bool isSite=false;
            try
            {
                SPMP.log("In isSiteUrl2013 method");
                Microsoft.SharePoint.Client.Web web = c.Web;
                c.Load(web, w => w.ParentWeb );
                c.ExecuteQuery();
                SPMP.log("Parent web is: " + web.ParentWeb.Title);
                isSite=true;
            }
            catch (Exception e)
            {
                SPMP.log("isSiteUrl2013 Exception: " + e); 
                return false;
            }
            return isSite;
        }


        /// <summary>
        /// Compares the site collection's and the web's server-relative URLs. Equal values mean the
        /// URL is the root web, so the result is false. "/sites/a" against "/sites/a/sub" gives
        /// true, and any exception also gives true.
        /// </summary>
        public static Boolean isSiteUrl2010(ClientContext c)
        {
            bool isSite=true;
            try
            {
                SPMP.log("In isSiteUrl2010 method");
                Microsoft.SharePoint.Client.Site site = c.Site;
                c.Load(site, s => s.ServerRelativeUrl);
                c.ExecuteQuery();
                SPMP.log("ServerRelativeUrl of SiteCollection is: " + site.ServerRelativeUrl);
                Microsoft.SharePoint.Client.Web web = c.Web;
                c.Load(web, w => w.ServerRelativeUrl);
                c.ExecuteQuery();
                SPMP.log("ServerRelativeUrl of Site is: " + web.ServerRelativeUrl);
                if (site.ServerRelativeUrl.Equals(web.ServerRelativeUrl))
                {
                        isSite=false;
                }
            }
            catch(Exception e)
            {
                SPMP.log("isSiteUrl2010 Exception:" + e);
                return true;
            }
            return isSite;
        }

        /// <summary>
        /// Returns the site collection Id as a Guid string after one round trip, or null if
        /// connecting or loading fails.
        /// </summary>
        public static String getSiteCollectionId(string SiteCollectionUrl, String userName, String password)
        {
            try
            {
                SPMP.log("Entered getSiteCollectionId to get Id for sitecollection : " + SiteCollectionUrl + " username " + userName);
                ClientContext context = new ClientContext(SiteCollectionUrl);
                context.Credentials = new NetworkCredential(getUserAlone(userName), password, getDomainAlone(userName));
                Microsoft.SharePoint.Client.Site site = context.Site;

                context.Load(site, s => s.Id);
                context.ExecuteQuery();

                SPMP.log("SiteCollectionId for url: " + SiteCollectionUrl + " is: " + site.Id.ToString());

                return site.Id.ToString();
            }
            catch (Exception e)
            {
                SPMP.log("SPMPSiteCollectionConfiguration getSiteCollectionId Exception : " + e);
            }
            return null;
        }    
    }
}
