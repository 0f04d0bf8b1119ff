/*
 * Runs SharePoint management operations through the client object model: it creates and configures
 * a site group, lists subwebs that have unique permissions, resets a web's role inheritance,
 * searches principals for a people picker, and resolves a name to a user or group. The four
 * operations turn the version string into an on-premise flag with checkIsOnPremise. They then
 * build an authenticated ClientContext for the site URL and credentials, queue loads and changes,
 * and send them with ExecuteQuery. createSharePointGroup and restoreInheritanceForweb return a
 * list holding one ManagementActionResult. nonInheritingWebs and getPeoplePickerValues return JSON
 * from jsonConverter, or null after logging the exception through log_mgmt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using Microsoft.SharePoint.Client;
using System.Security;
using System.Runtime.Serialization.Json;

using System.Security.Cryptography.X509Certificates;

using Microsoft.SharePoint.Client.UserProfiles;
using Microsoft.Online.SharePoint.TenantAdministration;

using Microsoft.CSharp;
using Microsoft.SharePoint.Client.Utilities;
using SPMP;

  
using SP = Microsoft.SharePoint.Client;

namespace SPMP
{
   public partial class SPManagerPlus : SPMP
    {

        #region createSharePointGroup

        /// <summary>
        /// creates the share point group
        /// </summary>
        /// <param name="name">group name</param>
        /// <param name="description">group description</param>
        /// <param name="ownerLoginName">owner login name</param>
        /// <param name="isAllowMembersEditMemship">isAllowMembersEditMemship</param>
        /// <param name="isAllowReqToJoinLeave">isAllowReqToJoinLeave</param>
        /// <param name="isOnlyMemViewMemship">isOnlyMemViewMemship</param>
        /// <param name="isAutoAcceptRequests">isAutoAcceptRequests</param>
        public static object createSharePointGroup(string siteUrl, string userName, string password, string version,bool isServerSide, string name, string description
            , string ownerLoginName, bool isAllowMembersEditMemship
            , bool isAllowReqToJoinLeave, bool isOnlyMemViewMemship, bool isAutoAcceptRequests,string email, long operationId)
        {

            //setup 
            bool isOnPremise = true;
            // Lets the catch block tell a failure of the creation round trip from a later failure
            // while setting the owner or flags. Once the group exists, the operation is still
            // reported as Success.
            bool isGroupCreated = false;

            // The initial true is always replaced here, so the flag depends only on the version
            // string.
            isOnPremise = checkIsOnPremise(version);
            // create an array of management action objects that we populate with the result of the operation. 
            List<ManagementActionResult> results = new List<ManagementActionResult>();
            // The success path and the catch block fill this same result object. The catch sets
            // the identifying fields again, so they are filled whichever step threw.
            ManagementActionResult result = new ManagementActionResult();
            //the success / failure messages will go here
            StringBuilder mgmtLog = new StringBuilder();

            try
            {
                log_mgmt("in create group");
                // fill out the site name and url, the object type and status information on this result.
                result.setSiteUrl(siteUrl);
                // The result's user name field holds the new group's name, not the account that
                // runs the operation.
                result.setUserName(name);
                result.setobjectType("SharePoint Group");
                result.setoperationId(operationId);
                result.setOccured(getCurrentTime());
                // using the client object. create the group as required.
                using ClientContext clientContext = getClientContext(siteUrl, userName, password, isServerSide, isOnPremise);

                Site site = clientContext.Site;
                Web web = clientContext.Web;

                GroupCreationInformation information = new GroupCreationInformation();
                information.Title = name;
                information.Description = description;
                // Add only queues the creation, with title and description. Nothing reaches the
                // server until the ExecuteQuery two lines down. The owner and membership flags are
                // applied in a second round trip, after the group exists.
                web.SiteGroups.Add(information);
                web.Update();
                clientContext.ExecuteQuery();
                mgmtLog.Append("SharePoint group created successfully. ");
                log_mgmt("SharePoint group created successfully. ");
                isGroupCreated = true;

                // EnsureUser is queued and not run until the second ExecuteQuery. An owner login
                // that cannot be resolved therefore throws after isGroupCreated is already true,
                // which sends the catch to its Success branch.
                User owner = web.EnsureUser(ownerLoginName);
                // Looks up the new group by its name, with the version passed on, so that the
                // owner and settings below are applied to the server object just created.
                SP.Group group = getSharePointGroup(clientContext, name, version);
                log_mgmt("isAllowMembersEditMemship :" + isAllowMembersEditMemship);
                log_mgmt("isAllowReqToJoinLeave :" + isAllowReqToJoinLeave);
                log_mgmt("isOnlyMemViewMemship :" + isOnlyMemViewMemship);
                log_mgmt("isAutoAcceptRequests :" + isAutoAcceptRequests);
                group.Owner = owner;
                group.AllowMembersEditMembership = isAllowMembersEditMemship;
                group.AllowRequestToJoinLeave = isAllowReqToJoinLeave;
                group.OnlyAllowMembersViewMembership = isOnlyMemViewMemship;
                group.AutoAcceptRequestToJoinLeave = isAutoAcceptRequests;
                // The email argument is used only when auto-accept is on; otherwise it is ignored.
                if (isAutoAcceptRequests)
                {
                    group.RequestToJoinLeaveEmailSetting = email;
                }
                group.Update();
                clientContext.ExecuteQuery();
                log_mgmt("group configuration finished");

                mgmtLog.Append(" Group Owner : ");
                mgmtLog.Append(ownerLoginName);
                result.setStatus("Success");
                result.setDetails(mgmtLog.ToString());

                results.Add(result);

                // Returned as object; the caller gets a List<ManagementActionResult> with exactly
                // one element on this path.
                return results;
            }
            catch (Exception e)
            {
                result.setSiteUrl(siteUrl);
                result.setUserName(name);
                result.setobjectType("SharePoint Group");
                result.setoperationId(operationId);
                result.setOccured(getCurrentTime());

                // Example: the first ExecuteQuery succeeds and the second throws because the owner
                // cannot be resolved. Status is Success and the details read "SharePoint group
                // created successfully.  Group owner or configuration setting error.". The
                // exception message goes only to the log.
                if (isGroupCreated)
                {
                    result.setStatus("Success");
                    mgmtLog.Append(" Group owner or configuration setting error.");
                    result.setDetails(mgmtLog.ToString());

                }
                else
                {
                    result.setStatus("Failed");
                    result.setDetails(e.Message);
                }

                log_mgmt("createSharePointGroup Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace);
                results.Add(result);
                return results;
            }
        }
        #endregion

        #region nonInheritingWebs
        /// <summary>
        /// Returns JSON for the webs from myAllWebsExcludeSite whose permissions are broken from
        /// their parent, or null when anything throws.
        /// </summary>
        public static string nonInheritingWebs(string siteUrl, string userName, string password, string version, bool isServerSide)
        {
            log_mgmt("in nonInheritingWebs");

            //setup
            bool isOnPremise = true;
            isOnPremise = checkIsOnPremise(version);
            List<NonInheritingWebs> nonInheritingWebs = new List<NonInheritingWebs>();

            try
            {
                // Unlike createSharePointGroup, this context is not wrapped in a using
                // declaration.
                ClientContext context = getClientContext(siteUrl, userName, password, isServerSide, isOnPremise);
                Web rootweb = context.Web;
                Site site = context.Site;
                context.Load(rootweb);
                context.Load(site);

                // The four properties named here are the ones the loop below reads after the
                // single ExecuteQuery that follows.
                var websAll = site.myAllWebsExcludeSite(w => w.Id, w => w.Title, w => w.ServerRelativeUrl, w => w.HasUniqueRoleAssignments);
                context.ExecuteQuery();
                var baseUrl = new Uri(siteUrl).GetLeftPart(UriPartial.Authority);
                foreach (Web web in websAll)
                {
                    //verify if the relevant site has unique permissions
                    if (web.HasUniqueRoleAssignments)
                    {
                        var url = baseUrl + web.ServerRelativeUrl;
                        NonInheritingWebs soloWeb = new NonInheritingWebs();
                        soloWeb.setId(web.Id);
                        soloWeb.setSiteCollectionUrl(siteUrl);
                        // For SharePoint 2010 the absolute URL is built locally from baseUrl.
                        // Other versions load the whole web and read its Url, which costs one
                        // extra round trip for each web with unique permissions.
                        if (isSharePoint2010(version))
                        {
                            soloWeb.setSiteUrl(url);
                        }
                        else
                        {
                            context.Load(web);
                            context.ExecuteQuery();
                            soloWeb.setSiteUrl(web.Url);
                        }
                        soloWeb.setSiteName(web.Title);
                        // Inside this branch HasUniqueRoleAssignments is true, so this always
                        // stores false.
                        soloWeb.setIsInherited(!web.HasUniqueRoleAssignments);
                        nonInheritingWebs.Add(soloWeb);
                    }
                }
                var json = jsonConverter(nonInheritingWebs);
                return json;
            }
            catch (Exception e)
            {
                log_mgmt("nonInheritingWebs Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace);
                // Any failure gives null, including a siteUrl that the Uri constructor rejects, so
                // callers must check for null before parsing the JSON.
                return null;
            }
        }
        #endregion

        #region restoreInheritanceForweb

        /// <summary>
        /// restores inheritance for the web
        /// </summary>
        public static object restoreInheritanceForweb(string siteUrl, string userName, string password, string version,bool isServerSide, long operationId)
        {


            log_mgmt("in nonInheritingWebs");

            //results container
            List<ManagementActionResult> results = new List<ManagementActionResult>();
            // One result object is returned whether or not the reset worked. The catch turns any
            // exception into a Failed entry instead of rethrowing it.
            ManagementActionResult result = new ManagementActionResult();

            //the success / failure messages will go here
            StringBuilder mgmtLog = new StringBuilder();
            bool isOnPremise = true;
            isOnPremise = checkIsOnPremise(version);

            //setup
            StringBuilder mgmtLogFragment = new StringBuilder();

            try
            {

                result.setSiteUrl(siteUrl);
                // "-" stands in for the user name, because the operation concerns the web itself
                // and not one principal.
                result.setUserName("-");
                result.setobjectType("Site");
                result.setoperationId(operationId);
                result.setOccured(getCurrentTime());

                //get the site details using the client object
                ClientContext clientContext = getClientContext(siteUrl, userName, password, isServerSide, isOnPremise);
                Web web = clientContext.Web;
                clientContext.Load(web);


                // Queues discarding the web's unique permissions so it inherits from its parent
                // again. The load, the reset and the update are all sent together by the single
                // ExecuteQuery below.
                web.ResetRoleInheritance();
                web.Update();
                clientContext.ExecuteQuery();
                mgmtLog.Append("Inheritance restored for ");
                mgmtLog.Append(siteUrl);
                mgmtLog.Append(" successfully.");

                mgmtLogFragment.Append("Inheritance restored for ");
                mgmtLogFragment.Append(siteUrl);
                mgmtLogFragment.Append(" successfully.");

                result.setStatus("Success");
                result.setDetails(mgmtLogFragment.ToString());


            }
            catch (Exception e)
            {
                // On failure the result's details carry only the raw exception message.
                mgmtLog.Clear();
                mgmtLog.Append("Failed with reason: ");
                mgmtLog.Append(e.Message);
                result.setStatus("Failed");
                result.setDetails(e.Message);
                log_mgmt("restoreInheritanceForweb Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace);
            }

            // add to the array of results.
            results.Add(result);
            return results;
        }
        #endregion

        #region getPeoplePickerValues

        public static string getPeoplePickerValues(string siteUrl, string userName, string password, string version, bool isServerSide,
            bool isOmitSharePointGroup, string searchString, string baseTableToFill, string columnSeparator)
        {
            log_mgmt("in getPeoplePickerValues");
            //setup
            bool isOnPremise = true;
            isOnPremise = checkIsOnPremise(version);

            string json;
            List<SPMPPeoplePicker> consolidatedPeoplePicker = new List<SPMPPeoplePicker>();
            try
            {
                // Builds the context inline the same way getClientContext does, choosing the
                // on-premise or online path by the version flag.
                CredentialSharePoint creden = new CredentialSharePoint();
                creden.setUserName(userName);
                creden.setPassword(password);
                ClientContext clientContext = new ClientContext(siteUrl);
                if (isOnPremise)
                    clientContext = sharepointOnPremise(clientContext, creden, isServerSide);
                else
                    clientContext = sharepointOnline(clientContext, creden);

                Web web = clientContext.Web;
                clientContext.Load(web);
                IList<PrincipalInfo> results;
                // With the flag set, the search covers users, security groups and distribution
                // lists, so SharePoint groups are left out. Otherwise every principal type is
                // searched. Both branches search all sources and return at most 100 matches.
                if (isOmitSharePointGroup)
                {
                    log_mgmt("in isOmitSPGroup");
                    results = Utility.SearchPrincipals(clientContext, web, searchString, PrincipalType.User | PrincipalType.SecurityGroup | PrincipalType.DistributionList, PrincipalSource.All, null, 100);
                }
                else
                {
                    results = Utility.SearchPrincipals(clientContext, web, searchString, PrincipalType.All, PrincipalSource.All, null, 100);
                }
                // This one round trip runs both the web load and the principal search, so
                // web.Title can be read later without another query.
                clientContext.ExecuteQuery();
                log_mgmt("count:"+results.Count);
                foreach (PrincipalInfo principal in results)
                {
                    SPMPPeoplePicker ppObj = new SPMPPeoplePicker();
                    // A PrincipalId of -1 marks a principal that was found but is not yet in the
                    // site's user list. EnsureUser adds it and gives back a site user Id, at the
                    // cost of one round trip per such principal.
                    if(principal.PrincipalId == -1){
                        User user = web.EnsureUser(principal.LoginName);
                        clientContext.Load(user);
                        clientContext.ExecuteQuery();
                        ppObj.setId(user.Id);
                    }else{
                        ppObj.setId(principal.PrincipalId);
                    }
                ppObj.setDisplayName(principal.DisplayName);
                ppObj.setLoginName(principal.LoginName);
                log_mgmt(principal.LoginName);
                ppObj.setEmail(principal.Email);

                // Only SharePoint groups carry the site's URL and title. Every other principal
                // type gets "-" in both fields and has its group flag set to false.
                if (principal.PrincipalType.Equals(PrincipalType.SharePointGroup))
                {
                    log_mgmt("setting SP group");
                    ppObj.setprincipalType(principal.PrincipalType.ToString());
                    ppObj.setSiteUrl(siteUrl);
                    ppObj.setSiteName(web.Title);
                    ppObj.setIsSharePointGroup(true);

                }
                else
                {
                    log_mgmt("setting  SP user");
                    ppObj.setprincipalType(principal.PrincipalType.ToString());
                    ppObj.setSiteUrl("-");
                    ppObj.setSiteName("-");
                    ppObj.setIsSharePointGroup(false);
                }
                consolidatedPeoplePicker.Add(ppObj);
                }
                json = jsonConverter(consolidatedPeoplePicker);
                return json;

            }
            catch (Exception e)
            {
                log_mgmt("getPeoplePickerValues Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace);
                // A failure of the search or of any EnsureUser call drops all results and returns
                // null.
                return null;
            }
        }
        #endregion

       
        #region getClientContext
        /// <summary>
        /// Wraps the credentials and hands a new context to sharepointOnPremise or
        /// sharepointOnline, then returns the context that call gives back. isServerSide only
        /// reaches the on-premise path. The caller owns the returned context.
        /// </summary>
        public static ClientContext getClientContext(string siteUrl,string userName,string password,bool isServerSide,bool isOnPremise)
        {
            CredentialSharePoint creden = new CredentialSharePoint();
            creden.setUserName(userName);
            creden.setPassword(password);
            ClientContext clientContext = new ClientContext(siteUrl);
            if (isOnPremise)
                clientContext = sharepointOnPremise(clientContext, creden, isServerSide);
            else
                clientContext = sharepointOnline(clientContext, creden);
            return clientContext;
        }
        #endregion

        #region getObjUser
        /*
         * This is used to resolve user 
         * If failed returns null
         */
        public static Principal getObjUser(ClientContext context, string user, bool isSharePointGroup, string version)
        {
            // Resolves a name to a Principal whose Id, LoginName and Title are loaded. Groups are
            // matched by title among the site groups and users go through EnsureUser. Any failure
            // is logged and returns null.
            try
            {
                Principal objUser;
                if (isSharePointGroup)
                {
                    // For 2010 the group is found with a filtered query and then fetched by Id,
                    // which takes two round trips. If no title matches, FirstOrDefault gives null,
                    // the Id access throws and the outer catch returns null.
                    if (isSharePoint2010(version))
                    {
                        IEnumerable<SP.Group> result = context.LoadQuery(context.Web.SiteGroups.Where(g => g.Title == user).Include(
                                    g => g.Title,
                                    g => g.LoginName,
                                    g => g.Id));
                        context.ExecuteQuery();
                        objUser = context.Web.SiteGroups.GetById(result.FirstOrDefault().Id);
                        context.Load(objUser,
                            obj => obj.Title,
                            obj => obj.LoginName,
                            obj => obj.Id);
                        context.ExecuteQuery();
                    }
                    else    // SharePoint 2013 / 2016
                    {
                        // The non-2010 branch looks the group up by name directly and needs one
                        // round trip.
                        objUser = context.Web.SiteGroups.GetByName(user);
                        context.Load(objUser,
                            ur => ur.Id,
                            ur => ur.LoginName,
                            ur => ur.Title);

                        context.ExecuteQuery();

                    }
                }
                else
                {
                    try
                    {
                        // EnsureUser adds the user to the site if it is absent, so resolving a
                        // user can change the site. The inner catch also returns null but logs
                        // with its own prefix.
                        objUser = context.Web.EnsureUser(user);
                        context.Load(objUser,
                            ur => ur.Id,
                            ur => ur.LoginName,
                            ur => ur.Title);

                        context.ExecuteQuery();
                    }
                    catch (Exception e2)
                    {
                        log_mgmt("GetObjUserException :" + e2.Message + "stack trace -" + e2.StackTrace);
                        return null;
                    }

                }
                return objUser;
            }
            catch (Exception e)
            {
                log_mgmt("GetObjUser Exception : "+e.Message + "stack trace -"+e.StackTrace);
                return null;
            }
        }

        #endregion
       

       
    }
}
