/*
 * Performs SharePoint group membership changes, grants site collection administrator rights and
 * changes audit settings, reporting each action as a list of ManagementActionResult records with
 * site URL, target name, object type, operation id, time, status and detail text. Most actions
 * work out online versus on-premises from the version string, open a client context through
 * getClientContext, find the group with getSharePointGroup, queue CSOM changes and send them with
 * ExecuteQuery. Administrator grants for SharePoint 2010 and on-premises auditing instead build a
 * PowerShell script and run it in a local or WSMan remote runspace. Every caller string placed in
 * those scripts passes through quotePowerShellString. Most errors are caught and become a Failed
 * record rather than being thrown, and the group user listing returns JSON or null.
 */
using System;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using Microsoft.SharePoint.Client;
using Microsoft.Online.SharePoint.TenantAdministration;
using Microsoft.SharePoint.Client.UserProfiles;
using System.Text;
using System.Web.Script.Serialization;
using Microsoft.SharePoint.Client.Utilities;
using System.Management;

namespace SPMP
{
    /// <summary>
    /// Automation for SPMP
    /// </summary>
    public partial class SPManagerPlus : SPMP
    {
        /// <summary>
        /// Add User To Group
        /// </summary>
        /// <param name="siteUrl"></param>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="version"></param>
        /// <param name="isServerSide"></param>
        /// <param name="sharePointGroupName"></param>
        /// <param name="user"></param>
        /// <param name="operationId"></param>
        /// <returns></returns>
        public static object addUserToSharePointGroup(string siteUrl, string userName, string password, string version, bool isServerSide, string sharePointGroupName, string user, long operationId)
        {
            // The version is resolved before the try block, so an exception thrown by
            // checkIsOnPremise reaches the caller instead of becoming a Failed record.
            bool isOnPremise = true;
            // The result is a one-element list returned as object, and the same actionResult is
            // added on both the success path and the catch path.
            List<ManagementActionResult> managementActionResult = new List<ManagementActionResult>();
            ManagementActionResult actionResult = new ManagementActionResult();
            StringBuilder sb = new StringBuilder();

            //whether the version is Online or OnPremise
            isOnPremise = checkIsOnPremise(version);

            try
            {
                // The record is filled before any remote call, so a failure at connection time
                // still reports site, type, operation id and time. The user-name field holds the
                // group name, not the user being added.
                actionResult.setSiteUrl(siteUrl);
                actionResult.setUserName(sharePointGroupName);
                actionResult.setobjectType("SharePoint Group");
                actionResult.setoperationId(operationId);
                actionResult.setOccured(getCurrentTime());

                // A null group from getSharePointGroup is turned into an exception below, so a
                // missing group ends in the same Failed path as a server error.
                ClientContext ctx = getClientContext(siteUrl, userName, password, isServerSide, isOnPremise);
                Group group = getSharePointGroup(ctx, sharePointGroupName, version);

                if (group != null)
                {
                    // EnsureUser resolves the login name and adds it to the site's users if
                    // needed. That request, AddUser and both Update calls are only queued, and the
                    // single ExecuteQuery sends them together, so nothing changes on the server
                    // before that line.
                    Microsoft.SharePoint.Client.User usr = ctx.Web.EnsureUser(user);
                    group.Users.AddUser(usr);
                    group.Update();
                    ctx.Web.Update();
                    ctx.ExecuteQuery();
                    // With user "user1" and group "Members", the details read "user1 added to
                    // Group Members successfully."
                    sb.Append(user);
                    sb.Append(" added to Group "+sharePointGroupName+" successfully." );
                    actionResult.setStatus("Success");
                    actionResult.setDetails(sb.ToString());
                } 
                else
                {
                    throw new Exception("SharePoint group not found");
                }
                managementActionResult.Add(actionResult);
                return managementActionResult;
            }
            catch (Exception e)
            {
                actionResult.setStatus("Failed");
                // A server message containing "Can not find the user" is reported with a short
                // fixed text. Any other error keeps its own message behind a prefix.
                if (e.Message.Contains("Can not find the user"))
                {
                    actionResult.setDetails("Error message : User not found");
                }
                else
                {
                    actionResult.setDetails("Error message: " + e.Message);
                }
                managementActionResult.Add(actionResult);
                // Only the message goes into the record; the stack trace goes to the log alone.
                log_mgmt("addUserToSharePointGroup Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace);
                return managementActionResult;
            }
        }

        /// <summary>
        /// Remove User from Group
        /// </summary>
        /// <param name="siteUrl"></param>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="version"></param>
        /// <param name="isServerSide"></param>
        /// <param name="sharePointGroupName"></param>
        /// <param name="user"></param>
        /// <param name="operationId"></param>
        /// <returns></returns>
        public static object removeUserFromSharePointGroup(string siteUrl, string userName, string password, string version, bool isServerSide, string sharePointGroupName, string user, long operationId)
        {
            bool isOnPremise = true;
            // Same online/on-premises resolution as the add method, also done outside the try
            // block.
            isOnPremise = checkIsOnPremise(version);
            List<ManagementActionResult> managementActionResult = new List<ManagementActionResult>();
            ManagementActionResult actionResult = new ManagementActionResult();
            StringBuilder sb = new StringBuilder();

            try
            {
                // As in the add method, the record carries the group name in its user-name field
                // and is filled before connecting.
                actionResult.setSiteUrl(siteUrl);
                actionResult.setUserName(sharePointGroupName);
                actionResult.setobjectType("SharePoint Group");
                actionResult.setoperationId(operationId);
                actionResult.setOccured(getCurrentTime());

                ClientContext ctx = getClientContext(siteUrl, userName, password, isServerSide, isOnPremise);
                Group group = getSharePointGroup(ctx, sharePointGroupName, version);

                if (group != null)
                {
                    // The user is ensured on the site first, because Remove needs a User object.
                    // The removal and both updates are sent together by the single ExecuteQuery.
                    Microsoft.SharePoint.Client.User usr = ctx.Web.EnsureUser(user);
                    group.Users.Remove(usr);
                    group.Update();
                    ctx.Web.Update();
                    ctx.ExecuteQuery();
                    sb.Append(user);
                    sb.Append(" removed from Group "+sharePointGroupName+" successfully." );
                    actionResult.setStatus("Success");
                    actionResult.setDetails(sb.ToString());
                }
                else
                {
                    throw new Exception("SharePoint Group not available");
                }
                managementActionResult.Add(actionResult);
                return managementActionResult;
            }
            catch (Exception ex)
            {
                // Unlike the add method, the "Can not find the user" message counts here as
                // Success, with details saying the user is not in the group. Every other error is
                // Failed with its message.
                if (ex.Message.Contains("Can not find the user"))
                {
                    actionResult.setDetails("Message : User not available in the SharePoint group");
                    actionResult.setStatus("Success");
                }
                else
                {
                    actionResult.setDetails("Error message: " + ex.Message);
                    actionResult.setStatus("Failed");
                }
                managementActionResult.Add(actionResult);
                log_mgmt("removUserFromSharePointGroup Exception \n Message : " + ex.Message + " \n Stacktrace : " + ex.StackTrace);
                return managementActionResult;
            }
        }

        /// <summary>
        /// Get SharePoint Group Users
        /// </summary>
        /// <param name="siteUrl"></param>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="version"></param>
        /// <param name="groupName"></param>
        /// <param name="isServerSide"></param>
        /// <returns></returns>
        public static string sharePointGroupUsers(string siteUrl, string userName, string password, string version, string groupName, bool isServerSide)
        {
            // Returns the members of one group as JSON, or null on any error.
            log_mgmt("in sharePointGroupUsers");
            string json;
            bool isOnPremise = true;
            // The result decides whether getClientContext builds an online or an on-premises
            // context.
            isOnPremise = checkIsOnPremise(version);

            List<SharePointGroupUsers> groupUsers = new List<SharePointGroupUsers>();

            try
            {
                ClientContext ctx = getClientContext(siteUrl, userName, password, isServerSide, isOnPremise);

                Web web = ctx.Web;
                Site svSite = ctx.Site;
                // These loads are only queued. They are sent with the next ExecuteQuery, at the
                // latest the one below that also fetches the group's users.
                ctx.Load(web);
                ctx.Load(svSite);
                Group spGroup = getSharePointGroup(ctx, groupName, version);

                if (spGroup != null)
                {
                    // CSOM collections must be loaded and executed before they are enumerated;
                    // looping over an unloaded Users collection throws.
                    ctx.Load(spGroup.Users);
                    ctx.ExecuteQuery();

                    foreach (Microsoft.SharePoint.Client.User user in spGroup.Users)
                    {
                        // Each member becomes one record, with the requested siteUrl as its site
                        // collection URL and PrincipalType written as its enum name, such as
                        // "User" or "SecurityGroup".
                        SharePointGroupUsers sharePointGroupUsers = new SharePointGroupUsers();

                        sharePointGroupUsers.setLoginName(user.LoginName);
                        sharePointGroupUsers.setUserId(user.Id);
                        sharePointGroupUsers.setName(user.Title);
                        sharePointGroupUsers.setEmail(user.Email);
                        sharePointGroupUsers.setUserType(user.PrincipalType.ToString());
                        sharePointGroupUsers.setSiteCollectionUrl(siteUrl);

                        groupUsers.Add(sharePointGroupUsers);
                    }
                    // A group with no members still reaches this line, with an empty list.
                    json = jsonConverter(groupUsers);
                    return json;
                }
                else
                {
                    log_mgmt("Group Obj is empty. SiteCollection Url: " + siteUrl + "  group name: " + groupName);
                    // A missing group and any other error both end in a null return. Only the log
                    // lines tell them apart.
                    throw new Exception("Group empty");
                }
            }
            catch (Exception ex)
            {
                log_mgmt("Exception in Group Users: " + ex.Message + " stack trace:" + ex.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Copy SharePoint Group Users
        /// </summary>
        /// <param name="sourceSiteUrl"></param>
        /// <param name="destinationSiteUrl"></param>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="version"></param>
        /// <param name="isServerSide"></param>
        /// <param name="sourceSharePointGroupName"></param>
        /// <param name="destinationSharePointGroupName"></param>
        /// <param name="users"></param>
        /// <param name="isMoveGroupUsers"></param>
        /// <param name="operationId"></param>
        /// <returns></returns>
        public static object copySharePointGroupUsers(string sourceSiteUrl, string destinationSiteUrl, string userName, string password, string version, bool isServerSide, string sourceSharePointGroupName, string destinationSharePointGroupName, string users, bool isMoveGroupUsers, long operationId)
        {
            // The list starts empty and is passed into addBulkUsersToSharePointGroup, which adds
            // its single record to this same instance.
            List<ManagementActionResult> managementActionResult = new List<ManagementActionResult>();

            try
            {
                // Works only on the destination site and destination group, with the caller's
                // comma-separated user list. The source group name is used only in the detail
                // text, and isCopyOperation is passed as true.
                managementActionResult = addBulkUsersToSharePointGroup(destinationSiteUrl, userName, password, version, isServerSide, destinationSharePointGroupName, sourceSharePointGroupName, users, true, managementActionResult, operationId);
                return managementActionResult;
            }
            catch (Exception e)
            {
                // addBulkUsersToSharePointGroup records its own errors. An exception that reaches
                // this catch, such as one thrown by a null version before that method's try block,
                // returns the list as it is, which is then empty.
                log_mgmt("Exception in copySharePointGroupUsers! error message: " + e.Message + " stackTrace: " + e.StackTrace);
                return managementActionResult;
            }
        }

        /// <summary>
        /// Move SharePoint Group Users
        /// </summary>
        /// <param name="sourceSiteUrl"></param>
        /// <param name="destinationSiteUrl"></param>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="version"></param>
        /// <param name="isServerSide"></param>
        /// <param name="sourceSharePointGroupName"></param>
        /// <param name="destinationSharePointGroupName"></param>
        /// <param name="users"></param>
        /// <param name="isMoveGroupUsers"></param>
        /// <param name="operationId"></param>
        /// <returns></returns>
        public static object moveSharePointGroupUsers(string sourceSiteUrl, string destinationSiteUrl, string userName, string password, string version, bool isServerSide, string sourceSharePointGroupName, string destinationSharePointGroupName, string users, bool isMoveGroupUsers, long operationId)
        {
            // Removes users from the source group on sourceSiteUrl when asked to.
            log_mgmt("in moveSharePointGroupUsers");
            List<ManagementActionResult> managementActionResult = new List<ManagementActionResult>();

            try
            {
                // When isMoveGroupUsers is false, no call is made and an empty list is returned.
                // When it is true, the users are removed from the source group, with
                // isCopyOperation passed as false.
                if (isMoveGroupUsers)
                    managementActionResult = removeBulkUsersFromSharePointGroup(sourceSiteUrl, userName, password, version, isServerSide, sourceSharePointGroupName, users, false, managementActionResult, operationId);
                return managementActionResult;
            }
            catch (Exception e)
            {
                log_mgmt("Exception in moveSharePointGroupUsers! error message: " + e.Message + " stackTrace: " + e.StackTrace);
                // As with copy, this catch is reached only by an exception thrown before the bulk
                // method's own try block, and it returns the list unchanged.
                return managementActionResult;
            }
        }

        /// <summary>
        /// Add BulkUsers To SharePoint Group
        /// </summary>
        /// <param name="siteUrl"></param>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="version"></param>
        /// <param name="isServerSide"></param>
        /// <param name="sharePointGroupName"></param>
        /// <param name="sourceSharePointGroupName"></param>
        /// <param name="users"></param>
        /// <param name="isCopyOperation"></param>
        /// <param name="managementActionResult"></param>
        /// <param name="operationId"></param>
        /// <returns></returns>
        public static List<ManagementActionResult> addBulkUsersToSharePointGroup(string siteUrl, string userName, string password, string version, bool isServerSide, string sharePointGroupName, string sourceSharePointGroupName, string users, bool isCopyOperation, List<ManagementActionResult> managementActionResult, long operationId)
        {
            bool isOnPremise = true;
            // Only the exact, case-sensitive string "online" selects the cloud context here,
            // rather than a checkIsOnPremise call. A null version throws before the try block and
            // the exception reaches the caller.
            if (version.Equals("online"))
            {
                isOnPremise = false;
            }

            // All users handled in one call share this single record, so the caller's list grows
            // by exactly one entry.
            ManagementActionResult actionResult = new ManagementActionResult();
            StringBuilder sb = new StringBuilder();
            StringBuilder successUsers = new StringBuilder();
            StringBuilder failedUsers = new StringBuilder();

            try
            {
                // The fields are set before connecting so that a Failed record still carries the
                // site, group and operation id.
                actionResult.setSiteUrl(siteUrl);
                actionResult.setUserName(sharePointGroupName);
                actionResult.setobjectType("SharePoint Group");
                actionResult.setoperationId(operationId);
                actionResult.setOccured(getCurrentTime());

                ClientContext ctx = getClientContext(siteUrl, userName, password, isServerSide, isOnPremise);
                Group group = getSharePointGroup(ctx, sharePointGroupName, version);

                if (group != null)
                {
                    Web web = ctx.Web;
                    // Split keeps entries exactly as given. "a, b" yields "a" and " b" with its
                    // leading space, and a trailing comma yields an empty entry; each entry
                    // reaches EnsureUser unchanged.
                    string[] USERS = users.Split(',');
                    List<Microsoft.SharePoint.Client.User> userAdded = new List<Microsoft.SharePoint.Client.User>();

                    // Each user gets its own ExecuteQuery inside its own try, so a user that
                    // cannot be resolved or added only lands in failedUsers and the loop moves on.
                    // For "a,b" where b fails, successUsers ends as "a, " and failedUsers as "b,".
                    foreach (string user in USERS) {
                        try
                        {
                            Microsoft.SharePoint.Client.User usr = ctx.Web.EnsureUser(user);
                            group.Users.AddUser(usr);
                            group.Update();
                            web.Update();
                            ctx.ExecuteQuery();
                            successUsers.Append(user);
                            successUsers.Append(", ");
                        }
                        catch (Exception ex)
                        {
                            log_mgmt("allBulkUsers Exception \n for the user : " + user + " Message: " + ex.Message + " \n Stacktrace : " + ex.StackTrace);
                            failedUsers.Append(user);
                            failedUsers.Append(",");
                        }
                    }
                    // With groups Src and Dst and the example above, the details read "Users are
                    // copied from Src to Dst. Successfully copied the follwing users: a,  Failed
                    // for the follwing users: b,".
                    sb.Append("Users are copied from ");
                    sb.Append(sourceSharePointGroupName);
                    sb.Append(" to ");
                    sb.Append(sharePointGroupName);
                    sb.Append(".");

                    // Each section is appended only when its builder has text, so a run with no
                    // failures has no "Failed" part.
                    if (successUsers != null && !successUsers.ToString().Equals(string.Empty))
                    {
                        sb.Append(" Successfully copied the follwing users: ");
                        sb.Append(successUsers.ToString());
                    }
                    if (failedUsers != null && !failedUsers.ToString().Equals(string.Empty))
                    {
                        sb.Append(" Failed for the follwing users: ");
                        sb.Append(failedUsers.ToString());
                    }
                    // Status is Success whenever the group was found, even if every user failed.
                    // The per-user outcome exists only in the details text.
                    actionResult.setStatus("Success");
                    actionResult.setDetails(sb.ToString());
                    managementActionResult.Add(actionResult);
                }
                else
                {
                    throw new Exception("SharePoint group not found");
                }
            }
            catch (Exception e)
            {
                // Reached when connecting or looking up the group fails, or when the group is
                // missing. The bare message becomes the details.
                actionResult.setStatus("Failed");
                actionResult.setDetails(e.Message);
                managementActionResult.Add(actionResult);
                log_mgmt("addBulkUsersToSharePointGroup Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace);
            }
            return managementActionResult;
        }

        /// <summary>
        /// Remove BulkUsers From SharePoint Group
        /// </summary>
        /// <param name="siteUrl"></param>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="version"></param>
        /// <param name="isServerSide"></param>
        /// <param name="sharePointGroupName"></param>
        /// <param name="users"></param>
        /// <param name="isCopyOperation"></param>
        /// <param name="managementActionResult"></param>
        /// <param name="operationId"></param>
        /// <returns></returns>
        public static List<ManagementActionResult> removeBulkUsersFromSharePointGroup(string siteUrl, string userName, string password, string version, bool isServerSide, string sharePointGroupName, string users, bool isCopyOperation, List<ManagementActionResult> managementActionResult, long operationId)
        {
            bool isOnPremise = true;
            // Same exact "online" test as the bulk add, also outside the try block, so a null
            // version is thrown to the caller.
            if (version.Equals("online"))
            {
                isOnPremise = false;
            }

            ManagementActionResult actionResult = new ManagementActionResult();
            StringBuilder sb = new StringBuilder();
            StringBuilder successUsers = new StringBuilder();
            StringBuilder failedUsers = new StringBuilder();

            try
            {
                // One record for the whole batch; its user-name field holds the group name.
                actionResult.setSiteUrl(siteUrl);
                actionResult.setUserName(sharePointGroupName);
                actionResult.setobjectType("SharePoint Group");
                actionResult.setoperationId(operationId);
                actionResult.setOccured(getCurrentTime());

                ClientContext ctx = getClientContext(siteUrl, userName, password, isServerSide, isOnPremise);
                Group group = getSharePointGroup(ctx, sharePointGroupName, version);

                if (group != null)
                {
                    Web web = ctx.Web;
                    // Entries are not trimmed, so spaces after commas become part of the name
                    // passed to EnsureUser.
                    string[] USERS = users.Split(',');
                    List<Microsoft.SharePoint.Client.User> userAdded = new List<Microsoft.SharePoint.Client.User>();

                    // Each removal is sent on its own, so one failing user does not stop the rest.
                    // The successful users are collected with ", " between them and the failed
                    // users with ",".
                    foreach (string user in USERS)
                    {
                        try
                        {
                            Microsoft.SharePoint.Client.User usr = ctx.Web.EnsureUser(user);
                            group.Users.Remove(usr);
                            group.Update();
                            web.Update();
                            ctx.ExecuteQuery();
                            successUsers.Append(user);
                            successUsers.Append(", ");
                        }
                        catch (Exception ex)
                        {
                            log_mgmt("allBulkUsers Exception \n for the user : " + user + " Message: " + ex.Message + " \n Stacktrace : " + ex.StackTrace);
                            failedUsers.Append(user);
                            failedUsers.Append(",");
                        }
                    }
                    // The details name only the group the users were removed from, and they reuse
                    // the "copied" wording for the successful users.
                    sb.Append("Users are moved from ");
                    sb.Append(sharePointGroupName);
                    sb.Append(".");

                    if (successUsers != null && !successUsers.ToString().Equals(string.Empty))
                    {
                        sb.Append(" Successfully copied the follwing users: ");
                        sb.Append(successUsers.ToString());
                    }
                    if (failedUsers != null && !failedUsers.ToString().Equals(string.Empty))
                    {
                        sb.Append(" Failed for the follwing users: ");
                        sb.Append(failedUsers.ToString());
                    }
                    // As in the add method, Success only means the group was found; individual
                    // failures are listed in the details.
                    actionResult.setStatus("Success");
                    actionResult.setDetails(sb.ToString());
                    managementActionResult.Add(actionResult);
                }
                else
                {
                    throw new Exception("SharePoint group not found");
                }
            }
            catch (Exception e)
            {
                // Covers connection errors, lookup errors and a missing group.
                actionResult.setStatus("Failed");
                actionResult.setDetails(e.Message);
                managementActionResult.Add(actionResult);
                log_mgmt("removeBulkUsersFromSharePointGroup Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace);
            }
            return managementActionResult;
        }

        /// <summary>
        /// Add Site Collection Administrator
        /// </summary>
        /// <param name="siteUrl"></param>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="version"></param>
        /// <param name="computerName"></param>
        /// <param name="useCredSSP"></param>
        /// <param name="isServerSide"></param>
        /// <param name="user"></param>
        /// <param name="isSharePointGroup"></param>
        /// <param name="operationId"></param>
        /// <returns></returns>
        public static object addSiteCollectionAdministrator(string siteUrl, string userName, string password, string version, string computerName, bool useCredSSP, bool isServerSide, string user, bool isSharePointGroup, long operationId)
        {
            // Grants site collection administrator rights either through CSOM or through a
            // PowerShell script, depending on the version.
            List<ManagementActionResult> managementActionResult = new List<ManagementActionResult>();
            ManagementActionResult actionResult = new ManagementActionResult();
            bool isOnPremise = true;

            //whether the version is Online or OnPremise
            isOnPremise = checkIsOnPremise(version);

            try
            {
                //CSOM approach for sp2013 (except older version), sp2016 & O365
                if (!isSharePoint2010(version))
                {
                    // Every version that isSharePoint2010 rejects goes through CSOM. The result of
                    // getObjUser is cast to User, so an object of another type throws
                    // InvalidCastException and ends in the outer catch as Failed.
                    actionResult.setSiteUrl(siteUrl);
                    actionResult.setUserName(user);
                    actionResult.setobjectType("Site Collection");
                    actionResult.setoperationId(operationId);
                    actionResult.setOccured(getCurrentTime());

                    ClientContext ctx = getClientContext(siteUrl, userName, password, isServerSide, isOnPremise);
                    Microsoft.SharePoint.Client.User usr = (Microsoft.SharePoint.Client.User)getObjUser(ctx, user, isSharePointGroup, version);

                    // Setting IsSiteAdmin and calling Update only queue the change. Load and
                    // ExecuteQuery then send it and refresh usr in one round trip.
                    usr.IsSiteAdmin = true;
                    usr.Update();
                    ctx.Load(usr);
                    ctx.ExecuteQuery();

                    actionResult.setStatus("Success");
                    actionResult.setDetails("Added to Site Collection Administrators.");

                }

                //Powershell for sp2010
                else
                {
                    //powershell remoting
                    try
                    {
                        // wsmConn stays null when isServerSide is true, and that selects a
                        // runspace on the local machine below.
                        WSManConnectionInfo wsmConn = null;

                        if (!isServerSide)
                        {
                            // Getting FQDN of computer
                            computerName = getFQDN(computerName);
                            // The remote connection uses the FQDN form of the computer name,
                            // together with the caller's credentials and the CredSSP choice.
                            wsmConn = openWsManConnection(userName, password, computerName, useCredSSP);
                        }
                        Runspace runspace;
                        if (wsmConn != null)
                        {
                            runspace = RunspaceFactory.CreateRunspace(wsmConn);
                        }
                        else
                        {
                            // A local runspace is created with defaults for the listed version
                            // strings. Any other version gets its runspace from
                            // getRunspaceForPowerShellVersion(2). This list differs from the one
                            // in enableAuditing: it includes "onlinesite" and omits "sp2016".
                            if ("sp2013".Equals(version) || "online".Equals(version) || "onlinesite".Equals(version) || "site_15".Equals(version))
                            {
                                runspace = RunspaceFactory.CreateRunspace();
                            }
                            else
                            {
                                runspace = getRunspaceForPowerShellVersion(2); //2 - powerShell 2.0
                            }
                        }

                        // The using block disposes the runspace even when Open or Invoke throws.
                        // The explicit pipeline Dispose and Close run only on the normal path.
                        using (runspace)
                        {
                            runspace.Open();

                            //Creating a pipeline
                            Pipeline pipeLine = runspace.CreatePipeline();

                            //adding script to the pipeline
                            pipeLine.Commands.AddScript(getScriptForAddAdministrator2010(siteUrl, user));

                            //Executing pipeline
                            pipeLine.Invoke();
                            // Reaching this line means Invoke returned without throwing. Errors
                            // that the script writes without stopping it do not throw, so they
                            // still lead to Success.
                            pipeLine.Dispose();
                            runspace.Close();
                        }
                        // The record is filled only after the script has run, so both the success
                        // and the failure branch set every field themselves.
                        actionResult.setSiteUrl(siteUrl);
                        actionResult.setUserName(user);
                        actionResult.setobjectType("Site Collection");
                        actionResult.setoperationId(operationId);
                        actionResult.setOccured(getCurrentTime());
                        actionResult.setStatus("Success");
                        actionResult.setDetails("Added to Site Collection Administrators.");

                    }
                    catch (Exception powerShellException)
                    {
                        // Any failure on the remoting path, from the FQDN lookup through Invoke,
                        // is reported with fixed setup instructions. The actual exception text
                        // goes only to the log.
                        log_mgmt("addSiteCollectionAdministrator PowerShell Exception \n Message : " + powerShellException.Message + " \n Stacktrace : " + powerShellException.StackTrace);
                        actionResult.setSiteUrl(siteUrl);
                        actionResult.setUserName(user);
                        actionResult.setobjectType("Site Collection");
                        actionResult.setoperationId(operationId);
                        actionResult.setOccured(getCurrentTime());
                        actionResult.setStatus("Failed");
                        actionResult.setDetails("Error! do powershell remoting settings manually. open the Powershell with administrator privilege in the Farm Server Machine and run the commands 'Enable-PSRemoting -Force; Enable-WSManCredSSP -Role Server -Force'. Open Powershell with administrator privilege in the machine where Cloud Security Plus application is installed and run ' Enable-PSRemoting -Force; Enable-WSManCredSSP -Role Client -DelegateComputer 'server.domain.com' ' ");
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached from the CSOM path or from isSharePoint2010. Fields set before the error
                // keep their values in the record.
                actionResult.setStatus("Failed");
                actionResult.setDetails(ex.Message);
                log_mgmt("addSiteCollectionAdministrator Exception \n Message : " + ex.Message + " \n Stacktrace : " + ex.StackTrace);
            }
            // The single add point for every path, so the list always holds exactly one record.
            managementActionResult.Add(actionResult);
            return managementActionResult;
        }

        /// <summary>
        /// Quote a value as a PowerShell single-quoted string literal
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string quotePowerShellString(string value)
        {
            // PowerShell treats the straight quote and the curly single quotes U+2018, U+2019,
            // U+201A and U+201B all as single-quote marks. Inside a single-quoted literal, a quote
            // mark is escaped by doubling it, and such literals do not expand $ or backticks.
            // Doubling each mark therefore keeps the value one literal string. Example: O'Brien
            // becomes 'O''Brien', and null becomes ''.
            string escaped = (value ?? string.Empty).Replace("'", "''").Replace("\u2018", "\u2018\u2018").Replace("\u2019", "\u2019\u2019").Replace("\u201A", "\u201A\u201A").Replace("\u201B", "\u201B\u201B");
            return "'" + escaped + "'";
        }

        /// <summary>
        /// Get Script For Add Admin 
        /// </summary>
        /// <param name="siteUrl"></param>
        /// <param name="user"></param>
        /// <returns></returns>
        public static string getScriptForAddAdministrator2010(string siteUrl, string user)
        {
            StringBuilder script = new StringBuilder();
            // The snap-in is added only when it is not already loaded, because adding a snap-in
            // that is already present raises an error.
            script.Append("if((Get-PSSnapin -Name Microsoft.SharePoint.PowerShell -ErrorAction SilentlyContinue) -eq $null)\n");
            script.Append("{\n");
            script.Append("\tAdd-PsSnapin Microsoft.SharePoint.PowerShell\n");
            script.Append("}\n");
            // Both caller values enter the script only as quoted literals, so their content cannot
            // change the script's structure.
            script.Append(" $url =" + quotePowerShellString(siteUrl) + ";\n");
            script.Append(" $username =" + quotePowerShellString(user) + ";\n");
            script.Append(" $web = Get-SPWeb $url \n");
            // EnsureUser resolves the name on the web at the given URL, adding the user to that
            // site if needed.
            script.Append("$user = $web.EnsureUser($username) \n");
            // PowerShell converts any non-empty string to $true when it is assigned to a boolean
            // property, so "true" sets the flag. update() saves the change.
            script.Append("$user.IsSiteAdmin = \"true\" \n");
            script.Append("$user.update() \n");
            return script.ToString();
        }

        /// <summary>
        /// Enable Auditing 
        /// </summary>
        /// <param name="siteUrl"></param>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="version"></param>
        /// <param name="computerName"></param>
        /// <param name="useCredSSP"></param>
        /// <param name="isServerSide"></param>
        /// <param name="selectedEvents"></param>
        /// <param name="auditLogRetentionPeriod"></param>
        /// <param name="auditLogTrim"></param>
        /// <param name="operationId"></param>
        /// <returns></returns>
        public static object enableAuditing(string siteUrl, string userName, string password, string version, string computerName, bool useCredSSP, bool isServerSide, string selectedEvents, string auditLogRetentionPeriod, bool auditLogTrim, long operationId)
        {
            // Sets the site collection's audit flags, and optionally audit log trimming, through
            // CSOM online or through a PowerShell script on-premises.
            List<ManagementActionResult> managementActionResult = new List<ManagementActionResult>();
            ManagementActionResult actionResult = new ManagementActionResult();
            bool isOnPremise = true;

            //whether the version is Online or OnPremise
            isOnPremise = checkIsOnPremise(version);

            try
            {
                //CSOM approach for SharePoint Online
                if (isOnPremise == false)
                {
                    // Only the online case uses CSOM here. Every on-premises version goes through
                    // PowerShell, unlike the administrator method, which splits on SharePoint
                    // 2010.
                    actionResult.setSiteUrl(siteUrl);
                    actionResult.setUserName("-");
                    actionResult.setobjectType("Site Collection");
                    actionResult.setoperationId(operationId);
                    actionResult.setOccured(getCurrentTime());

                    ClientContext ctx = getClientContext(siteUrl, userName, password, isServerSide, isOnPremise);

                    // The event names come as one comma-separated string, and each entry is parsed
                    // on its own without trimming.
                    string[] eventsSelected = selectedEvents.Split(',');
                    // The mask starts with no flags, and each selected event ORs its flag in.
                    AuditMaskType mask = 0;

                    foreach (string selectedEvent in eventsSelected)
                    {
                        // "Delete" stands for two flags. Every other entry must match an
                        // AuditMaskType member name exactly, so "View,Delete" gives View |
                        // ChildDelete | ObjectDelete. An unknown name, an empty entry or a space
                        // after a comma makes Enum.Parse throw, which fails the action before
                        // anything is sent.
                        if (selectedEvent.Equals("Delete"))
                        {
                            mask |= (AuditMaskType)Enum.Parse(typeof(AuditMaskType), "ChildDelete");
                            mask |= (AuditMaskType)Enum.Parse(typeof(AuditMaskType), "ObjectDelete");
                        }
                        else
                        {
                            mask |= (AuditMaskType)Enum.Parse(typeof(AuditMaskType), selectedEvent);
                        }
                    }
                    Site site = ctx.Site;
                    // The assignment replaces the site's existing audit flags; it does not add to
                    // them.
                    site.Audit.AuditFlags = mask;
                    site.Audit.Update();

                    // When auditLogTrim is false, the site's retention and trimming settings are
                    // left unchanged. When it is true, int.Parse throws FormatException on text
                    // such as "30 days", so the action fails before ExecuteQuery and nothing is
                    // saved.
                    if (auditLogTrim)
                    {
                        site.AuditLogTrimmingRetention = int.Parse(auditLogRetentionPeriod);
                        site.TrimAuditLog = true;
                    }

                    // One ExecuteQuery sends the audit flag update and the trimming settings
                    // together.
                    ctx.ExecuteQuery();
                    actionResult.setStatus("Success");
                    actionResult.setDetails("Audit Settings changed successfully.");
                }
                else
                {
                    try
                    {
                        //powershell remoting
                        log_mgmt("enable auditing for onpremise");
                        WSManConnectionInfo wsmConn = null;
                        // As in the administrator method, a null wsmConn means a local runspace,
                        // which is used when isServerSide is true.
                        if (!isServerSide)
                        {
                            // Getting FQDN of computer
                            computerName = getFQDN(computerName);
                            wsmConn = openWsManConnection(userName, password, computerName, useCredSSP);
                            log_mgmt("got connection info");
                        }
                        Runspace runspace;
                        if (wsmConn != null)
                        {
                            runspace = RunspaceFactory.CreateRunspace(wsmConn);
                            log_mgmt("runspace got");
                        }
                        else
                        {
                            // The local-runspace version list here includes "sp2016" but not
                            // "onlinesite". Any other version gets the PowerShell 2.0 runspace.
                            if ("sp2013".Equals(version) || "sp2016".Equals(version) || "online".Equals(version) || "site_15".Equals(version))
                            {
                                runspace = RunspaceFactory.CreateRunspace();
                            }
                            else
                            {
                                runspace = getRunspaceForPowerShellVersion(2); //2 - powerShell 2.0
                            }
                        }

                        // The runspace is disposed even when Open or Invoke throws.
                        using (runspace)
                        {
                            runspace.Open();

                            //Creating a pipeline
                            Pipeline pipeline = runspace.CreatePipeline();

                            //adding script to the pipeline
                            log_mgmt("getting script");
                            // The script carries the events, the trimming choice and the retention
                            // period as quoted PowerShell text. It is run without further
                            // arguments.
                            pipeline.Commands.AddScript(getScriptForEnableAuditingOnpremise(siteUrl, selectedEvents, auditLogTrim, auditLogRetentionPeriod));
                            log_mgmt("got script");
                            //Executing pipeline
                            pipeline.Invoke();
                            pipeline.Dispose();
                            runspace.Close();
                        }
                        // The record is filled only after Invoke returns without throwing.
                        actionResult.setSiteUrl(siteUrl);
                        actionResult.setUserName("-");
                        actionResult.setobjectType("Site Collection");
                        actionResult.setoperationId(operationId);
                        actionResult.setOccured(getCurrentTime());
                        actionResult.setStatus("Success");
                        actionResult.setDetails("Audit Settings changed successfully.");

                    }
                    catch (Exception powerShellException)
                    {
                        // As in the administrator method, every remoting failure reports the same
                        // setup instructions, and the real message goes only to the log.
                        log_mgmt("enableAuditing PowerShell Exception \n Message : " + powerShellException.Message + " \n Stacktrace : " + powerShellException.StackTrace);
                        actionResult.setSiteUrl(siteUrl);
                        actionResult.setUserName("-");
                        actionResult.setobjectType("Site Collection");
                        actionResult.setoperationId(operationId);
                        actionResult.setOccured(getCurrentTime());
                        actionResult.setStatus("Failed");
                        actionResult.setDetails("Error! do powershell remoting settings manually. open the Powershell with administrator privilege in the Farm Server Machine and run the commands 'Enable-PSRemoting -Force; Enable-WSManCredSSP -Role Server -Force'. Open Powershell with administrator privilege in the machine where Cloud Security Plus application is installed and run ' Enable-PSRemoting -Force; Enable-WSManCredSSP -Role Client -DelegateComputer 'server.domain.com' ' ");
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached by errors from the online path, including failures of Enum.Parse and
                // int.Parse and connection errors.
                actionResult.setStatus("Failed");
                actionResult.setDetails(ex.Message);
                log_mgmt("addSiteCollectionAdministrator Exception \n Message : " + ex.Message + " \n Stacktrace : " + ex.StackTrace);
            }
            // Exactly one record is added for every path.
            managementActionResult.Add(actionResult);
            return managementActionResult;
        }

        /// <summary>
        /// Get scri[t For Enable Auditing ONPremise
        /// </summary>
        /// <param name="siteUrl"></param>
        /// <param name="selectedEvents"></param>
        /// <param name="auditLogTrim"></param>
        /// <param name="auditLogRetentionPeriod"></param>
        /// <returns></returns>
        public static string getScriptForEnableAuditingOnpremise(string siteUrl, string selectedEvents, bool auditLogTrim, string auditLogRetentionPeriod)
        {
            log_mgmt("calling the convert method");
            // The events are turned into a single PowerShell expression; the on-premises path does
            // not build a numeric mask.
            string mask = convertEventsStrToAuditMask(selectedEvents);
            StringBuilder script = new StringBuilder();
            script.Append("if((Get-PSSnapin -Name Microsoft.SharePoint.PowerShell -ErrorAction SilentlyContinue) -eq $null)\n");
            script.Append("{\n");
            script.Append("\tAdd-PsSnapin Microsoft.SharePoint.PowerShell\n");
            script.Append("}\n");
            script.Append(" $url =" + quotePowerShellString(siteUrl) + ";\n");
            // $mask receives the -bor expression, so PowerShell evaluates it into one
            // SPAuditMaskType value when the script runs.
            script.Append("$mask = " + mask + " \n");
            script.Append(" $site = Get-SPSite $url \n");
            // Unlike the online path, trimming is switched off explicitly when auditLogTrim is
            // false.
            if (auditLogTrim)
            {
                script.Append("$site.TrimAuditLog = $true\n");
                // The retention value is inserted as a quoted string, and PowerShell converts it
                // to the property's numeric type when it is assigned.
                script.Append("$site.AuditLogTrimmingRetention = " + quotePowerShellString(auditLogRetentionPeriod) + " \n");
            }
            else
            {
                script.Append("$site.TrimAuditLog = $false\n");
            }
            // The new flags replace the existing ones, and Audit.Update() saves them.
            script.Append("$site.Audit.AuditFlags = $mask\n");
            script.Append("$site.Audit.Update()\n");
            // The full generated script, including the site URL and the event names, is written to
            // the log.
            log_mgmt("Audit Mask Update Script " + script.ToString());
            return script.ToString();
        }

        /// <summary>
        /// Convert EeventStrToAuditMask
        /// </summary>
        /// <param name="selectedEvents"></param>
        /// <returns></returns>
        public static string convertEventsStrToAuditMask(string selectedEvents)
        {
            try
            {
                log_mgmt("in convert method");
                // Builds a PowerShell expression that casts each event name to SPAuditMaskType and
                // joins the casts with -bor. For "View,Update" it gives
                // [Microsoft.SharePoint.SPAuditMaskType]'View' -bor
                // [Microsoft.SharePoint.SPAuditMaskType]'Update'.
                StringBuilder audiMask = new StringBuilder();
                string[] events = selectedEvents.Split(',');
                int i = 0;
                // The loop writes every name except the last one, each followed by -bor. When it
                // ends, i equals Length - 1 and the last name is written without an operator, so
                // no -bor is left at the end. Split always returns at least one element, so
                // events[i] exists.
                for (; i < events.Length - 1; i++)
                {
                    log_mgmt("in for loop" + i);
                    audiMask.Append("[Microsoft.SharePoint.SPAuditMaskType]");
                    // Each name is quoted, so the cast happens at run time inside PowerShell, and
                    // an unknown name fails there rather than here.
                    audiMask.Append(quotePowerShellString(events[i]));
                    audiMask.Append(" -bor ");
                }
                audiMask.Append("[Microsoft.SharePoint.SPAuditMaskType]");
                audiMask.Append(quotePowerShellString(events[i]));
                log_mgmt("audiMas: " + audiMask.ToString());

                return audiMask.ToString();
            }
            catch (Exception ex)
            {
                // A null selectedEvents throws on Split and returns null. The caller concatenates
                // that null as empty text.
                log_mgmt("Exception in EnableAuditing -  Converting string array to AuditMaskTypeerror: " + ex.Message + "Stacktrace: " + ex.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Delete SharePoint Group
        /// </summary>
        /// <param name="siteUrl"></param>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="version"></param>
        /// <param name="isServerSide"></param>
        /// <param name="sharePointGroupName"></param>
        /// <param name="operationId"></param>
        /// <returns></returns>
        public static object deleteSharePointGroup(string siteUrl, string userName, string password, string version, bool isServerSide, string sharePointGroupName, long operationId)
        {
            // Deletes a group from the site collection's groups and reports the outcome as one
            // record.
            bool isOnPremise = true;

            //whether the version is Online or OnPremise
            isOnPremise = checkIsOnPremise(version);

            List<ManagementActionResult> managementActionResult = new List<ManagementActionResult>();
            ManagementActionResult actionResult = new ManagementActionResult();
            StringBuilder sb = new StringBuilder();

            try
            {
                // The group name goes into the record's user-name field, and the fields are set
                // before connecting so that failures still carry them.
                actionResult.setSiteUrl(siteUrl);
                actionResult.setUserName(sharePointGroupName);
                actionResult.setobjectType("SharePoint Group");
                actionResult.setoperationId(operationId);
                actionResult.setOccured(getCurrentTime());

                ClientContext ctx = getClientContext(siteUrl, userName, password, isServerSide, isOnPremise);
                Group group = getSharePointGroup(ctx, sharePointGroupName, version);

                if (group != null)
                {
                    // Removing the group from SiteGroups is only queued, and the deletion takes
                    // effect when ExecuteQuery sends it.
                    ctx.Web.SiteGroups.Remove(group);
                    ctx.ExecuteQuery();

                    // With group "Members", the details read "SharePoint group deleted
                    // successfully. Group Name : Members".
                    sb.Append("SharePoint group deleted successfully.");
                    sb.Append(" Group Name : ");
                    sb.Append(sharePointGroupName);
                    actionResult.setStatus("Success");
                    actionResult.setDetails(sb.ToString());
                    managementActionResult.Add(actionResult);
                    return managementActionResult;
                }
                else
                {
                    log_mgmt("Group not found. name: " + sharePointGroupName);
                    // A missing group is logged by name and then reported through the same Failed
                    // path as any server error.
                    throw new Exception("Group not found!");
                }
            }
            catch (Exception ex)
            {
                // The message is prefixed in the record, and the stack trace goes only to the log.
                actionResult.setStatus("Failed");
                actionResult.setDetails("Error message: " + ex.Message);
                log_mgmt("deleteSharePointGroup Exception \n Message : " + ex.Message + " \n Stacktrace : " + ex.StackTrace);
                managementActionResult.Add(actionResult);
                return managementActionResult;
            }
        }
    }
}
