/*
 * Runs one sync pass for a SharePoint site and writes the collected rows to a table file.
 * syncingSPMPWeb and syncingSPMPList each build credentials, pick a helper by the version string
 * and by whether a last change token was supplied, let that helper fill a shared list, then pass
 * the list to fileWrite and return whatever string the helper produced. A non-empty last token
 * means an incremental pass between two change tokens; otherwise a full pass runs and the returned
 * string stays empty. groupInformationUpdateHelper is the incremental pass for site groups: it
 * reads group changes between two tokens, appends rows for added or changed groups to the caller's
 * list, and returns the deleted groups as JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using Microsoft.SharePoint.Client;
using Microsoft.Online.SharePoint.TenantAdministration;
using Tenants = Microsoft.Online.SharePoint.TenantAdministration;
using Microsoft.SharePoint.Client.UserProfiles;
using System.Web.Script.Serialization;
namespace SPMP
{
    public partial class SPManagerPlus : SPMP
    {
        /// <summary>
        /// Returns the update helper's string on an incremental pass, an empty string on a full
        /// pass or an unmatched version, and null if anything throws; the web rows themselves reach
        /// the caller only through the file written at the end.
        /// </summary>
        public static string syncingSPMPWeb(String siteUrl, String userName, String password, String baseTableToFill, String contentDatabaseId,
                                        String webAppId, String farmId, String version, Boolean isServerSide,
                                        String lastChangeToken, String currentChangeToken, String columnSeparator)
        {
            SPMP.log("Web Sync begins for " + siteUrl);
            // Filled in place by whichever helper runs below; it starts empty so an unknown
            // version still produces a write of zero rows.
            List<SPManagerPlus.SPMPWeb> webList = new List<SPManagerPlus.SPMPWeb>();
            // Starts as an empty string rather than null so a full pass, which never assigns it,
            // can be told apart from a failure, which returns null.
            String webRes = "";
            try
            {
                SPManagerPlus.CredentialSharePoint credential = new SPManagerPlus.CredentialSharePoint();
                credential.setUserName(userName);
                credential.setPassword(password);
                // Only "sp2013", "sp2016", "sp2010" and "online" are handled; any other value
                // falls through with no helper called.
                switch (version)
                {
                    case "sp2013":
                    case "sp2016":
                        // A null or empty last token selects the full pass; any other value, even
                        // without a current token, selects the incremental pass.
                        if (lastChangeToken != null && !lastChangeToken.Equals(""))
                        {
                            //Updating
                            SPMP.log("Sync proceeds with webInformationUpdateHelper start-" + lastChangeToken + " end-" + currentChangeToken);
                            // The first boolean here is true for the on-premise versions and false
                            // in the online case below, which is the only argument that differs
                            // between the two incremental calls.
                            webRes = SPManagerPlus.webInformationUpdateHelper(siteUrl, contentDatabaseId, webAppId, farmId, credential, webList,
                                                    true, isServerSide, lastChangeToken, currentChangeToken);
                        }
                        else
                        {
                            //Syncing
                            SPMP.log("Sync proceeds with webInformationHelper");
                            // The full pass returns nothing used here, so webRes stays empty and
                            // only the filled webList carries the result.
                            SPManagerPlus.webInformationHelper(siteUrl, contentDatabaseId, webAppId, farmId, credential, webList,
                                                    true, true, isServerSide);
                        }
                        break;
                    // Same token rule as the 2013/2016 case, but routed to helpers with the 2010
                    // suffix.
                    case "sp2010":
                        if (lastChangeToken != null && !lastChangeToken.Equals(""))
                        {
                            //Updating
                            SPMP.log("Sync proceeds with webInformationUpdateHelper2010 start-" + lastChangeToken + " end-" + currentChangeToken);
                            webRes = SPManagerPlus.webInformationUpdateHelper2010(siteUrl, contentDatabaseId, webAppId, farmId, credential, webList,
                                                        true, isServerSide, lastChangeToken, currentChangeToken);
                        }
                        else
                        {
                            //Syncing
                            SPMP.log("Sync proceeds with webInformationHelper2010");
                            SPManagerPlus.webInformationHelper2010(siteUrl, contentDatabaseId, webAppId, farmId, credential, webList,
                                                    true, true, isServerSide);
                        }
                        break;
                    case "online":
                        if (lastChangeToken != null && !lastChangeToken.Equals(""))
                        {
                            //Updating
                            SPMP.log("Sync proceeds with webInformationUpdateHelper start-" + lastChangeToken + " end-" + currentChangeToken);
                            webRes = SPManagerPlus.webInformationUpdateHelper(siteUrl, contentDatabaseId, webAppId, farmId, credential, webList,
                                                    false, isServerSide, lastChangeToken, currentChangeToken);
                        }
                        else
                        {
                            //Syncing
                            SPMP.log("Sync proceeds with webInformationHelper");
                            // Unlike the online incremental call, this full-pass call keeps true
                            // as its first boolean and passes false as the second.
                            SPManagerPlus.webInformationHelper(siteUrl, contentDatabaseId, webAppId, farmId, credential, webList,
                                                    true, false, isServerSide);
                        }
                        break;
                }
                // Runs after every branch, including an unmatched version, so the table file is
                // written even when the list is empty; an exception in the helper skips this
                // write.
                SPManagerPlus.fileWrite(webList, baseTableToFill, columnSeparator);
                // Returning inside the try keeps the null at the end reserved for the exception
                // path.
                return webRes;
            }
            catch (Exception ex)
            {
                SPMP.log("SPMP.SPManagerPlus.syncingSPMPWeb " + ex);
            }
            // Reached only after an exception has been logged; callers should treat null as a
            // failed sync.
            return null;
        }

        /// <summary>
        /// Mirrors syncingSPMPWeb for lists, with isDocumentLibrary passed through to every helper,
        /// so the same call shape serves both plain lists and document libraries.
        /// </summary>
        public static string syncingSPMPList(String siteUrl, String userName, String password, String baseTableToFill, String contentDatabaseId,
                                        String webAppId, String farmId, String version, Boolean isDocumentLibrary, Boolean isServerSide,
                                        String lastChangeToken, String currentChangeToken, String columnSeparator)
        {
            SPMP.log("List Sync begins for " + siteUrl + " isDocumentLibrary " + isDocumentLibrary +" Last Token "+ lastChangeToken + " Current token "+ currentChangeToken);
            List<SPManagerPlus.SPMPList> listList = new List<SPManagerPlus.SPMPList>();
            // Stays empty on a full pass or unmatched version and becomes null only when an
            // exception is caught.
            String listRes = "";
            try
            {
                SPManagerPlus.CredentialSharePoint credential = new SPManagerPlus.CredentialSharePoint();
                credential.setUserName(userName);
                credential.setPassword(password);
                // An unrecognized version skips every helper, and the empty listList is still
                // written below.
                switch (version)
                {
                    case "sp2013":
                    case "sp2016":
                        // A null or empty last token means the full pass; any other value is
                        // handed on with the current token as the range end.
                        if (lastChangeToken != null && !lastChangeToken.Equals(""))
                        {
                            //Updating
                            SPMP.log("Sync proceeds with listInformationUpdateHelper start-" + lastChangeToken + " end-" + currentChangeToken);
                            listRes = SPManagerPlus.listInformationUpdateHelper(siteUrl, contentDatabaseId, webAppId, farmId, credential, listList,
                                                    isDocumentLibrary, true, isServerSide, lastChangeToken, currentChangeToken);
                        }
                        else
                        {
                            //Initialization
                            SPMP.log("Sync proceeds with listInformationHelper");
                            SPManagerPlus.listInformationHelper(siteUrl, contentDatabaseId, webAppId, farmId, credential, listList,
                                                    isDocumentLibrary, true, isServerSide);
                        }
                        break;
                    // 2010 uses separate list helpers but the same booleans as the 2013/2016 case.
                    case "sp2010":

                        if (lastChangeToken != null && !lastChangeToken.Equals(""))
                        {
                            //Updating
                            SPMP.log("Sync proceeds with listInformationUpdateHelper2010 start-" + lastChangeToken + " end-" + currentChangeToken);
                            listRes = SPManagerPlus.listInformationUpdateHelper2010(siteUrl, contentDatabaseId, webAppId, farmId, credential, listList,
                                                        isDocumentLibrary, true, isServerSide, lastChangeToken, currentChangeToken);
                        }
                        else
                        {
                            //Initialization
                            SPMP.log("Sync proceeds with listInformationHelper2010");
                            SPManagerPlus.listInformationHelper2010(siteUrl, contentDatabaseId, webAppId, farmId, credential, listList,
                                                    isDocumentLibrary, true, isServerSide);
                        }
                        break;
                    // In the online case the boolean after isDocumentLibrary is false for both the
                    // incremental and the full-pass call.
                    case "online":
                        if (lastChangeToken != null && !lastChangeToken.Equals(""))
                        {
                            //Updating
                            SPMP.log("Sync proceeds with listInformationUpdateHelper start-" + lastChangeToken + " end-" + currentChangeToken);
                            listRes = SPManagerPlus.listInformationUpdateHelper(siteUrl, contentDatabaseId, webAppId, farmId, credential, listList,
                                                    isDocumentLibrary, false, isServerSide, lastChangeToken, currentChangeToken);
                        }
                        else
                        {
                            //Initialization
                            SPMP.log("Sync proceeds with listInformationHelper");
                            SPManagerPlus.listInformationHelper(siteUrl, contentDatabaseId, webAppId, farmId, credential, listList,
                                                    isDocumentLibrary, false, isServerSide);
                        }
                        break;
                }
                // Writes whatever the helper added; if the helper threw, control jumps to the
                // catch and no file is written.
                SPManagerPlus.fileWrite(listList, baseTableToFill, columnSeparator);
                return listRes;
            }
            catch (Exception ex)
            {
                SPMP.log("SPMP.SPManagerPlus.syncingSPMPList  isDocumentLibrary " + isDocumentLibrary + ex);
            }
            // Null signals failure; the isDocumentLibrary value is included in the log line above
            // so list and library failures can be told apart.
            return null;
        }

        /// <summary>
        /// Appends one SPMPGroup per added, updated or membership-changed group to results and
        /// returns a JSON array of the groups deleted in the token range, or null on any exception,
        /// in which case results may already hold some rows.
        /// </summary>
        public static string groupInformationUpdateHelper(String url, String contentDatabaseId, String webAppId, String farmId, CredentialSharePoint c,
                                             List<SPManagerPlus.SPMPGroup> results, Boolean isOnPremise,
                                             Boolean isServerSide,
                                             String startChangeToken, String endChangeToken)
        {
            try
            {
                SPManagerPlus.SPMPGroup spmpItem;
                List<int> distinctGroupIdsToDelete;
                Site s;

                // isOnPremise picks how the context is authenticated; isServerSide is used only on
                // the on-premise path.
                ClientContext clientContext = new ClientContext(url);
                if (isOnPremise)
                    clientContext = sharepointOnPremise(clientContext, c, isServerSide);
                else
                    clientContext = sharepointOnline(clientContext, c);

                // Site id, root web properties and the change collection are all queued first and
                // fetched together by the single ExecuteQuery below.
                s = clientContext.Site;
                clientContext.Load(s, n => n.Id);
                Web rootWeb = s.RootWeb;
                clientContext.Load(rootWeb,w => w.Id,w => w.Url,w => w.Title);
                // Limits the change query to groups between the two tokens; the root web loaded
                // above supplies the web fields of every row written here.
                ChangeCollection changes = getChangesFor("Group", clientContext, s, url, startChangeToken, endChangeToken);
                clientContext.Load(changes);
                // Must run before the LINQ queries, since the changes and the site and root web
                // properties are empty until the query returns.
                clientContext.ExecuteQuery();
                // Keeps one delete record per GroupId, taking the first, so a group deleted twice
                // in the range yields one JSON entry.
                List<ChangeGroup> deletedItemIDs = (from x in changes
                                                    select x as ChangeGroup into t
                                                    where t.ChangeType == ChangeType.DeleteObject
                                                    group t by t.GroupId into g
                                                    select g.First()).ToList<ChangeGroup>();

                // The same filter as above reduced to bare IDs, used only to exclude deleted
                // groups from the changed set.
                distinctGroupIdsToDelete = (from x in changes
                                            select x as ChangeGroup into t
                                            where t.ChangeType == ChangeType.DeleteObject
                                            group t by t.GroupId into g
                                            select g.First() into x
                                            select x.GroupId).ToList<int>();
                // Add, Update, MemberAdd and MemberDelete all count as a change, each GroupId is
                // kept once, and any id also deleted is dropped. Example: Add 5, Update 5, Delete
                // 7, MemberAdd 7 gives changed [5] and deleted [7].
                List<int> changedItemIDs = (from x in changes
                                            select x as ChangeGroup into t
                                            where ((t.ChangeType == ChangeType.Add) || (t.ChangeType == ChangeType.Update)) || ((t.ChangeType == ChangeType.MemberAdd) || (t.ChangeType == ChangeType.MemberDelete))
                                            group t by t.GroupId into g
                                            select g.First() into x
                                            select x.GroupId into x
                                            where !distinctGroupIdsToDelete.Contains(x)
                                            select x).ToList<int>();

                // Fetches the surviving groups with the listed properties; Users must be in this
                // list because usersCount below reads Users.Count.
                List<Microsoft.SharePoint.Client.Group> lstGroup = getGroupByIDs(changedItemIDs, clientContext,
                                                                                g => g.Id,g => g.Description,
                                                                                g => g.IsHiddenInUI,
                                                                                g => g.LoginName,
                                                                                g => g.Title,
                                                                                g => g.OwnerTitle,g => g.Users,
                                                                                g => g.AllowMembersEditMembership,
                                                                                g => g.AllowRequestToJoinLeave,
                                                                                g => g.AutoAcceptRequestToJoinLeave,
                                                                                g => g.CanCurrentUserEditMembership,
                                                                                g => g.CanCurrentUserManageGroup,
                                                                                g => g.CanCurrentUserViewMembership,
                                                                                g => g.OnlyAllowMembersViewMembership);
                // Each group becomes one row stamped with the caller's farm, web application and
                // content database ids plus the site and root web values.
                foreach (Group d in lstGroup)
                {

                    // isOnPremise is copied into each row so rows from on-premise and online
                    // sources can be told apart after they are written out.
                    spmpItem = new SPManagerPlus.SPMPGroup
                    {
                        contentDatabaseId = contentDatabaseId,
                        webApplicationId = webAppId,
                        farmId = farmId,
                        webTitle = rootWeb.Title,
                        webUrl = rootWeb.Url,
                        webId = rootWeb.Id,
                        groupId = d.Id,
                        siteId = s.Id,
                        description = d.Description,
                        isHiddenInUI = d.IsHiddenInUI,
                        loginName = d.LoginName,
                        title = d.Title,
                        ownerTitle = d.OwnerTitle,
                        usersCount = d.Users.Count,
                        canMembersEditMemberShip = d.AllowMembersEditMembership,
                        doesRequestToJoinLeaveAllowed = d.AllowRequestToJoinLeave,
                        isAutoAcceptOfRequestToJoinLeaveEnabled = d.AutoAcceptRequestToJoinLeave,
                        canCurrentUserEditMemberShip = d.CanCurrentUserEditMembership,
                        canCurrentUserManageGroup = d.CanCurrentUserManageGroup,
                        canCurrentUserViewMemberShip = d.CanCurrentUserViewMembership,
                        areMembersAloneAllowedToViewMembership = d.OnlyAllowMembersViewMembership,
                        isOnPremise = isOnPremise
                    };
                    // Rows are added to the caller's list, not returned; the return value carries
                    // only deletions.
                    results.Add(spmpItem);
                }
                // Deleted groups can no longer be loaded, so each entry holds just the group id
                // and the site, root web and farm ids needed to find the stored row.
                System.Collections.Generic.List<SPManagerPlus.SPMPDeletedGroup> deletedItemsList = new System.Collections.Generic.List<SPManagerPlus.SPMPDeletedGroup>();
                // One entry per distinct deleted GroupId, since deletedItemIDs was already
                // grouped.
                foreach (ChangeGroup item in deletedItemIDs)
                {
                    SPManagerPlus.SPMPDeletedGroup i = new SPManagerPlus.SPMPDeletedGroup
                    {
                        groupId = item.GroupId,
                        webId = rootWeb.Id,
                        siteId = s.Id,
                        farmId = farmId,
                    };
                    deletedItemsList.Add(i);
                }
                // The same JSON is logged and returned, so the log shows exactly what the caller
                // receives.
                SPMP.log("Deleted Groups " + jsonConverter(deletedItemsList));
                // With no deletions in the range this is the JSON of an empty list, not null; null
                // is returned only after an exception.
                return (jsonConverter(deletedItemsList));
            }catch(Exception ex)
            {
                SPMP.log("groupInformationUpdateHelper Url " + url + "  Exception : " + ex);
            }
            // Reached only through the catch after logging the url and exception.
            return null;
        }
    }
}
