/*
 * Routes a sync request for one SharePoint site to the helper that fills the requested table and
 * returns that helper's list as an Object. baseTableToFill picks the branch by exact,
 * case-sensitive comparison; an unknown name falls through every branch and returns null, and a
 * null name throws into the catch and also gives null. Both methods wrap the user name and
 * password in a CredentialSharePoint that is passed to each helper. The online method serves
 * fourteen table names and fixes isOnPremise to false; the OneDrive method serves three OneDrive
 * tables. Only the SiteCollections and Sites branches check a helper's result and return null on
 * false. The other branches return the list as it stands after the helper returns, which may be
 * empty or partly filled.
 */
using System;
using System.Collections.Generic;

namespace SPMP
{
    public partial class SPManagerPlus : SPMP
    {
        public static Object syncingSharePointDataOnline(String userName, String password, String baseTableToFill, String siteUrl, String contentDatabaseId, String webAppId, String farmId, Boolean isServerSide)
        {
            try
            {
                // This path only serves SharePoint Online, so every helper below gets false for
                // the on-premise flag.
                Boolean isOnPremise = false;
                CredentialSharePoint c = new CredentialSharePoint();
                c.setUserName(userName);
                c.setPassword(password);
                // String.Equals is ordinal, so "sitecollections" does not match this branch.
                if (baseTableToFill.Equals("SiteCollections"))
                {
                    List<SPMPSite> siteColls = new List<SPMPSite>();
                    // siteInformationHelper reports success with a bool, and false becomes a null
                    // result rather than an empty list.
                    if (SPManagerPlus.siteInformationHelper(siteUrl, contentDatabaseId, webAppId, farmId, c, siteColls, isOnPremise, isServerSide))
                        return siteColls;
                    return null;
                }
                else if (baseTableToFill.Equals("Sites"))
                {
                    List<SPMPWeb> webs = new List<SPMPWeb>();
                    if (SPManagerPlus.webInformationHelper(siteUrl, contentDatabaseId, webAppId, farmId, c, webs, true, isOnPremise, isServerSide))
                        return webs;
                    return null;
                }
                else if (baseTableToFill.Equals("Lists") || baseTableToFill.Equals("DocumentLibraries"))
                {
                    List<SPMPList> lists = new List<SPMPList>();
                    SPManagerPlus.listInformationHelper(siteUrl, contentDatabaseId, webAppId, farmId, c, lists, baseTableToFill.Equals("DocumentLibraries"), isOnPremise, isServerSide);
                    return lists;
                }
                else if (baseTableToFill.Equals("Groups") || baseTableToFill.Equals("MgmtGroups"))
                {
                    List<SPMPGroup> siteGroups = new List<SPMPGroup>();
                    SPManagerPlus.groupInformationHelper(siteUrl, contentDatabaseId, webAppId, farmId, c, siteGroups, isOnPremise, isServerSide);
                    return siteGroups;
                }
                else if (baseTableToFill.Equals("Users"))
                {
                    List<SPMPUser> siteUsers = new List<SPMPUser>();
                    SPManagerPlus.userInformationHelper(siteUrl, contentDatabaseId, webAppId, farmId, c, siteUsers, isOnPremise, isServerSide);
                    return siteUsers;
                }
                else if (baseTableToFill.Equals("Folders"))
                {
                    List<SPMPFolder> folders = new List<SPMPFolder>();
                    SPManagerPlus.folderInformationHelper(siteUrl, contentDatabaseId, webAppId, farmId, c, folders, isOnPremise, isServerSide);
                    return folders;
                }
                else if (baseTableToFill.Equals("Files"))
                {
                    List<SPMPFile> files = new List<SPMPFile>();
                    SPManagerPlus.fileInformationHelper(siteUrl, contentDatabaseId, webAppId, farmId, c, files, isOnPremise, isServerSide);
                    return files;
                }
                else if (baseTableToFill.Equals("RoleDefinitions"))
                {
                    List<SPMPRoleDefinition> siteRoles = new List<SPMPRoleDefinition>();
                    SPManagerPlus.siteRoleDefinitionsAndPermissionsHelper(siteUrl, contentDatabaseId, webAppId, farmId, c, siteRoles, isOnPremise, isServerSide);
                    return siteRoles;
                }
                else if (baseTableToFill.Equals("RoleAssignments"))
                {
                    List<SPMPRoleAssignment> siteRolesAssign = new List<SPMPRoleAssignment>();
                    // The two trailing nulls fill the parameters that syncingSPMPRoleAssignments
                    // fills with the last and current change tokens, so this call passes no token
                    // range.
                    SPManagerPlus.siteRoleAssignmentsAndMemberHelper(siteUrl, contentDatabaseId, webAppId, farmId, c, siteRolesAssign, isOnPremise, isServerSide, null, null);
                    return siteRolesAssign;
                }
                else if (baseTableToFill.Equals("ListRoleAssignments"))
                {
                    List<SPMPListRoleAssignment> listRoleAssigns = new List<SPMPListRoleAssignment>();
                    // This helper, like userAndGroupInformationHelper below, takes no content
                    // database or web application id.
                    SPManagerPlus.listRoleAssignmentInformationHelper(siteUrl, farmId, c, listRoleAssigns, isOnPremise, isServerSide);
                    return listRoleAssigns;
                }
                else if (baseTableToFill.Equals("UserAndPermissions"))
                {
                    List<SPMPUserPermissions> userPermissions = new List<SPMPUserPermissions>();
                    SPManagerPlus.userPermissions2013(siteUrl, contentDatabaseId, webAppId, farmId, c, userPermissions, isOnPremise, isServerSide);
                    return userPermissions;
                }
                else if (baseTableToFill.Equals("SPMPUserAndGroup"))
                {
                    List<SPMPUserAndGroup> userAndGroups = new List<SPMPUserAndGroup>();
                    SPManagerPlus.userAndGroupInformationHelper(siteUrl, farmId, c, userAndGroups, isOnPremise, isServerSide);
                    return userAndGroups;
                }
                else if (baseTableToFill.Equals("SiteUsersInformation"))
                {
                    List<SiteUsersInformation> siteUsersInformation = new List<SiteUsersInformation>();
                    SPManagerPlus.siteUsersInformationHelper(siteUrl, contentDatabaseId, webAppId, farmId, c, siteUsersInformation, isOnPremise, isServerSide);
                    return siteUsersInformation;
                }
            }
            catch (Exception e)
            {
                // Logs the message and the stack trace separately, then falls through to return
                // null.
                log("syncingSharePointDataOnline Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace);
            }
            return null;
        }

        /// <summary>
        /// OneDrive tables need only the site URL, farm id and credentials. There is no content
        /// database, web application, on-premise or server-side argument.
        /// </summary>
        public static Object syncingSharePointDataOneDrive(String userName, String password, String baseTableToFill, String siteUrl, String farmId)
        {
            try
            {
                CredentialSharePoint c = new CredentialSharePoint();
                c.setUserName(userName);
                c.setPassword(password);
                // Same exact, case-sensitive matching as above; any name other than the three ODB
                // tables returns null.
                if (baseTableToFill.Equals("ODBFolders"))
                {
                    List<ODBFolders> folders = new List<ODBFolders>();
                    SPManagerPlus.oneDriveBusinessFoldersInformationHelper(siteUrl, farmId, c, folders);
                    return folders;
                }
                else if (baseTableToFill.Equals("ODBDocuments"))
                {
                    List<ODBDocuments> documents = new List<ODBDocuments>();
                    SPManagerPlus.oneDriveBusinessDocumentsInformationHelper(siteUrl, farmId, c, documents);
                    return documents;
                }
                else if (baseTableToFill.Equals("ODBObjectsVsUserSharing"))
                {
                    List<ODBObjectsVsUserSharing> sharings = new List<ODBObjectsVsUserSharing>();
                    SPManagerPlus.oneDriveBusinessUserSharingHelper(siteUrl, farmId, c, sharings);
                    return sharings;
                }
            }
            catch (Exception e)
            {
                log("syncingSharePointDataOneDrive Exception : " + e);
            }
            return null;
        }
    }
}
