/*
 * Collects SharePoint inventory records for a site URL and appends them to caller-supplied typed
 * lists. Most helpers create a ClientContext, authenticate it through sharepointOnPremise or
 * sharepointOnline, and load the site id and the root web with its top-level folders. They then
 * walk the folders depth first, calling ExecuteQuery once per folder or file. Each method catches
 * and logs its own exceptions, so a failure leaves whatever records were already added in the
 * list. syncingSharePointDataOnPremise picks the helper from a table name and a version string and
 * returns the filled list as Object, or null; the OneDrive helpers instead run recursive CAML
 * queries against the "Documents" library.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Runtime.InteropServices;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using Microsoft.SharePoint.Client;
using System.Security.Principal;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using Microsoft.SharePoint.Client.UserProfiles;
using ClientOM = Microsoft.SharePoint.Client;
using System.Net.Security;
using System.Security.Authentication;
using SPMP;

namespace SPMP
{
    public partial class SPManagerPlus : SPMP
    {
        /// <summary>
        /// Fills results with one SPMPFolder per folder and returns nothing. The caller can tell
        /// success from failure only by the log. Top-level folders are added here, and each
        /// non-empty subfolder collection goes to folderInformation, which shares the same context
        /// and identifiers.
        /// </summary>
        public static void folderInformationHelper(String url, String contentDatabaseId, String webAppId, String farmId, CredentialSharePoint c, List<SPMPFolder> results, Boolean isOnPremise, Boolean isServerSide)
        {
            try
            {
                ClientContext ctx = new ClientContext(url);
                // Replaces ctx with the authenticated context the chosen helper returns.
                // isServerSide is passed only on the on-premise path.
                if (isOnPremise)
                    ctx = SPManagerPlus.sharepointOnPremise(ctx, c, isServerSide);
                else
                    ctx = SPManagerPlus.sharepointOnline(ctx, c);
                Microsoft.SharePoint.Client.Web web = ctx.Web;
                Microsoft.SharePoint.Client.Site site = ctx.Site;
                // These three loads go to the server together in the single ExecuteQuery below.
                // Only the site Id is requested, so reading any other site property later would
                // fail as not initialized.
                ctx.Load(site, s => s.Id);
                ctx.Load(web);
                ctx.Load(web, w => w.Folders);
                ctx.ExecuteQuery();
                // Each folder costs one extra round trip, so a web with N top-level folders needs
                // N+1 ExecuteQuery calls before recursion.
                foreach (Microsoft.SharePoint.Client.Folder folder in web.Folders)
                {
                    ctx.Load(folder);
                    // ParentFolder has to be loaded here because its Name is read in the
                    // initializer. Files and Folders are loaded so that their Count values are
                    // available.
                    ctx.Load(folder, f => f.ParentFolder, f => f.Files, f => f.Folders);
                    ctx.ExecuteQuery();
                    SPMPFolder spmpFolder = new SPMPFolder
                    {
                        contentDatabaseId = contentDatabaseId,
                        webApplicationId = webAppId,
                        farmId = farmId,
                        webTitle = web.Title,
                        webId = web.Id,
                        siteId = site.Id,
                        itemCount = folder.ItemCount,
                        name = folder.Name,
                        parentFolderName = folder.ParentFolder.Name,
                        serverRelativeUrl = folder.ServerRelativeUrl,
                        filesCount = folder.Files.Count,
                        isOnPremise = isOnPremise,
                    };
                    results.Add(spmpFolder);
                    // Recursion happens only for folders that actually contain subfolders. This
                    // skips a call for leaf folders.
                    if (folder.Folders.Count != 0)
                    {
                        SPManagerPlus.folderInformation(ctx, web.Title, web.Id, site.Id, contentDatabaseId, webAppId, farmId, folder.Folders, results, isOnPremise);
                    }
                }
            }
            catch (Exception e)
            {
                // The exception is swallowed. A failure on the third folder, for example, leaves
                // the first two folders' records, and any nested ones, in results.
                log("folderInformationHelper Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace);
            }
            return;
        }
        /// <summary>
        /// Builds one SPMPFile per file in files and appends it to results. Each file needs its own
        /// ExecuteQuery to bring in Author, ModifiedBy and Versions, so a folder of 50 files costs
        /// 50 round trips. An exception stops the loop at that file, while the files already added
        /// stay in results.
        /// </summary>
        public static void fileInformation(ClientContext client, String webTitle, Guid webId, Guid siteId, String contentDatabaseId, String webAppId, String farmId, String folderName, FileCollection files, List<SPMPFile> results, bool isOnPremise)
        {
            try
            {
                foreach (Microsoft.SharePoint.Client.File file in files)
                {
                    client.Load(file);
                    client.Load(file, ff => ff.Author, ff => ff.ModifiedBy, ff => ff.Versions);
                    client.ExecuteQuery();
                    // Both timestamps are stored as millisecond doubles produced by
                    // SPMP.ConvertToMilliseconds, not as DateTime values.
                    double createDate = SPMP.ConvertToMilliseconds(file.TimeCreated);
                    double modifiedDate = SPMP.ConvertToMilliseconds(file.TimeLastModified);
                    SPMPFile spmpFile = new SPMPFile
                    {
                        contentDatabaseId = contentDatabaseId,
                        webApplicationId = webAppId,
                        farmId = farmId,
                        webTitle = webTitle,
                        webId = webId,
                        siteId = siteId,
                        folderName = folderName,
                        authorLoginName = file.Author.LoginName,
                        checkInComment = file.CheckInComment,
                        contentTag = file.ContentTag,
                        eTag = file.ETag,
                        isExist = file.Exists,
                        length = file.Length,
                        majorVersion = file.MajorVersion,
                        minorVersion = file.MinorVersion,
                        modifiedBy = file.ModifiedBy.LoginName,
                        name = file.Name,
                        serverRelativeUrl = file.ServerRelativeUrl,
                        timeCreated = createDate,
                        timeLastModified = modifiedDate,
                        title = file.Title,
                        UIVersion = file.UIVersion,
                        UIVersionLabel = file.UIVersionLabel,
                        versionsCount = file.Versions.Count,
                        isOnPremise = isOnPremise
                    };
                    results.Add(spmpFile);
                }
            }
            catch (Exception e)
            {
                log("fileInformation Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace);
            }
            return;
        }
        /// <summary>
        /// Depth-first walk that records a folder's files before descending into its subfolders.
        /// Nested calls catch their own exceptions. So a failure deep in the tree only ends that
        /// nested call, and siblings at the outer level continue.
        /// </summary>
        public static void folderFileInformation(ClientContext client, String webTitle, Guid webId, Guid siteId, String contentDatabaseId, String webAppId, String farmId, FolderCollection folders, List<SPMPFile> results, bool isOnPremise)
        {
            try
            {
                // An empty collection returns at once, without any round trip.
                if (folders.Count == 0)
                    return;
                foreach (Microsoft.SharePoint.Client.Folder folder in folders)
                {
                    client.Load(folder);
                    client.Load(folder, f => f.Files, f => f.Folders);
                    // Files and Folders must be loaded before they are passed on or counted.
                    client.ExecuteQuery();

                    // Only folder.Name is recorded as folderName, not the path. Files in
                    // same-named folders at different depths therefore carry the same folderName.
                    SPManagerPlus.fileInformation(client, webTitle, webId, siteId, contentDatabaseId, webAppId, farmId, folder.Name, folder.Files, results, isOnPremise);
                    if (folder.Folders.Count != 0)
                    {
                        SPManagerPlus.folderFileInformation(client, webTitle, webId, siteId, contentDatabaseId, webAppId, farmId, folder.Folders, results, isOnPremise);
                    }
                }
            }
            catch (Exception e)
            {
                log("folderFileInformation Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace);
            }
        }
        /// <summary>
        /// Same traversal as folderInformationHelper, but it collects files instead of folders.
        /// Files in each top-level folder go through fileInformation, and deeper levels go through
        /// folderFileInformation.
        /// </summary>
        public static void fileInformationHelper(string url, string contentDatabaseId, string webAppId, string farmId, CredentialSharePoint c, List<SPMPFile> results, Boolean isOnPremise, Boolean isServerSide)
        {
            try
            {
                ClientContext ctx = new ClientContext(url);
                if (isOnPremise)
                    ctx = SPManagerPlus.sharepointOnPremise(ctx, c, isServerSide);
                else
                    ctx = SPManagerPlus.sharepointOnline(ctx, c);
                Microsoft.SharePoint.Client.Web web = ctx.Web;
                Microsoft.SharePoint.Client.Site site = ctx.Site;
                ctx.Load(site, s => s.Id);
                ctx.Load(web);
                ctx.Load(web, w => w.Folders);
                ctx.ExecuteQuery();
                foreach (Microsoft.SharePoint.Client.Folder folder in web.Folders)
                {
                    ctx.Load(folder);
                    // Files and Folders are loaded together, so the file list and the recursion
                    // decision share one round trip per top-level folder.
                    ctx.Load(folder, f => f.Files, f => f.Folders);
                    ctx.ExecuteQuery();
                    SPManagerPlus.fileInformation(ctx, web.Title, web.Id, site.Id, contentDatabaseId, webAppId, farmId, folder.Name, folder.Files, results, isOnPremise);
                    if (folder.Folders.Count != 0)
                    {
                        SPManagerPlus.folderFileInformation(ctx, web.Title, web.Id, site.Id, contentDatabaseId, webAppId, farmId, folder.Folders, results, isOnPremise);
                    }
                }
            }
            catch (Exception e)
            {
                log("fileInformationHelper Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace);
            }
            return;
        }
        /// <summary>
        /// Dispatches on baseTableToFill by exact, case-sensitive comparison and returns the filled
        /// list boxed as Object. An unknown table name, or an exception while building the
        /// credential or in a helper that throws, yields null. A version other than "sp2013",
        /// "sp2016" or "sp2010" calls no helper, and the branch returns its list empty.
        /// </summary>
        public static Object syncingSharePointDataOnPremise(String userName, String password, String baseTableToFill, String siteUrl, String contentDatabaseId, String webAppId, String farmId, String version, Boolean isServerSide)
        {
            try
            {
                // This entry point always reports data as on-premise to every helper it calls.
                Boolean isOnPremise = true;
                // flag starts true, so in the SiteCollections and Sites branches an unrecognised
                // version returns an empty list rather than null.
                Boolean flag = true;
                CredentialSharePoint c = new CredentialSharePoint();
                c.setUserName(userName);
                c.setPassword(password);
                if (baseTableToFill.Equals("SiteCollections"))
                {
                    List<SPMPSite> siteColls = new List<SPMPSite>();
                    // sp2013 and sp2016 share one helper. sp2010 has a separate 2010 variant
                    // wherever one is called.
                    if (version.Equals("sp2013") || version.Equals("sp2016"))
                        flag = SPManagerPlus.siteInformationHelper(siteUrl, contentDatabaseId, webAppId, farmId, c, siteColls, isOnPremise, isServerSide);
                    else if (version.Equals("sp2010"))
                        flag = SPManagerPlus.siteInformationHelper2010(siteUrl, contentDatabaseId, webAppId, farmId, c, siteColls, isOnPremise, isServerSide);
                    // Only SiteCollections and Sites turn a false result from the helper into
                    // null. The other branches return their list whatever the helper did.
                    if (flag)
                        return siteColls;
                    else
                        return null;
                }
                else if (baseTableToFill.Equals("Sites"))
                {
                    List<SPMPWeb> webs = new List<SPMPWeb>();
                    if (version.Equals("sp2013") || version.Equals("sp2016"))
                        flag = SPManagerPlus.webInformationHelper(siteUrl, contentDatabaseId, webAppId, farmId, c, webs, true, isOnPremise, isServerSide);
                    else if (version.Equals("sp2010"))
                        flag = SPManagerPlus.webInformationHelper2010(siteUrl, contentDatabaseId, webAppId, farmId, c, webs, true, isOnPremise, isServerSide);
                    if (flag)
                        return webs;
                    else
                        return null;
                }
                else if (baseTableToFill.Equals("Lists"))
                {
                    List<SPMPList> lists = new List<SPMPList>();
                    if (version.Equals("sp2013") || version.Equals("sp2016"))
                        SPManagerPlus.listInformationHelper(siteUrl, contentDatabaseId, webAppId, farmId, c, lists, false, isOnPremise ,isServerSide);
                    else if (version.Equals("sp2010"))
                        SPManagerPlus.listInformationHelper2010(siteUrl, contentDatabaseId, webAppId, farmId, c, lists, false, isOnPremise, isServerSide);
                    return lists;
                }
                else if (baseTableToFill.Equals("DocumentLibraries"))
                {
                    List<SPMPList> lists = new List<SPMPList>();
                    if (version.Equals("sp2013") || version.Equals("sp2016"))
                        SPManagerPlus.listInformationHelper(siteUrl, contentDatabaseId, webAppId, farmId, c, lists, true, isOnPremise ,isServerSide);
                    else if (version.Equals("sp2010"))
                        SPManagerPlus.listInformationHelper2010(siteUrl, contentDatabaseId, webAppId, farmId, c, lists, true, isOnPremise, isServerSide);
                    return lists;
                }
                else if (baseTableToFill.Equals("Groups") || baseTableToFill.Equals("MgmtGroups"))
                {
                    List<SPMPGroup> siteGroups = new List<SPMPGroup>();
                    if (version.Equals("sp2013") || version.Equals("sp2016"))
                        SPManagerPlus.groupInformationHelper(siteUrl, contentDatabaseId, webAppId, farmId, c, siteGroups, isOnPremise, isServerSide);
                    else if (version.Equals("sp2010"))
                        SPManagerPlus.groupInformationHelper2010(siteUrl, contentDatabaseId, webAppId, farmId, c, siteGroups, isOnPremise, isServerSide);
                    return siteGroups;
                }
                else if (baseTableToFill.Equals("Users"))
                {
                    List<SPMPUser> siteUsers = new List<SPMPUser>();
                    if (version.Equals("sp2013") || version.Equals("sp2016"))
                        SPManagerPlus.userInformationHelper(siteUrl, contentDatabaseId, webAppId, farmId, c, siteUsers, isOnPremise, isServerSide);
                    else if (version.Equals("sp2010"))
                        SPManagerPlus.userInformationHelper2010(siteUrl, contentDatabaseId, webAppId, farmId, c, siteUsers, isOnPremise, isServerSide);
                    return siteUsers;
                }
                else if (baseTableToFill.Equals("Folders"))
                {
                    List<SPMPFolder> folders = new List<SPMPFolder>();
                    // Both version branches call the same folderInformationHelper, so sp2010
                    // folders are read exactly as for sp2013 and sp2016.
                    if (version.Equals("sp2013") || version.Equals("sp2016"))
                        SPManagerPlus.folderInformationHelper(siteUrl, contentDatabaseId, webAppId, farmId, c, folders, isOnPremise, isServerSide);
                    else if (version.Equals("sp2010"))
                        SPManagerPlus.folderInformationHelper(siteUrl, contentDatabaseId, webAppId, farmId, c, folders, isOnPremise, isServerSide);
                    return folders;
                }
                else if (baseTableToFill.Equals("Files"))
                {
                    List<SPMPFile> files = new List<SPMPFile>();
                    // Unlike the Folders branch, Files has a separate 2010 helper for sp2010.
                    if (version.Equals("sp2013") || version.Equals("sp2016"))
                        SPManagerPlus.fileInformationHelper(siteUrl, contentDatabaseId, webAppId, farmId, c, files, isOnPremise, isServerSide);
                    else if (version.Equals("sp2010"))
                        SPManagerPlus.fileInformationHelper2010(siteUrl, contentDatabaseId, webAppId, farmId, c, files, isOnPremise, isServerSide);
                    return files;
                }
                else if (baseTableToFill.Equals("RoleDefinitions"))
                {
                    List<SPMPRoleDefinition> siteRoles = new List<SPMPRoleDefinition>();
                    // Both version branches call the same role-definition helper.
                    if (version.Equals("sp2013") || version.Equals("sp2016"))
                        SPManagerPlus.siteRoleDefinitionsAndPermissionsHelper(siteUrl, contentDatabaseId, webAppId, farmId, c, siteRoles, isOnPremise, isServerSide);
                    else if (version.Equals("sp2010"))
                        SPManagerPlus.siteRoleDefinitionsAndPermissionsHelper(siteUrl, contentDatabaseId, webAppId, farmId, c, siteRoles, isOnPremise, isServerSide);
                    return siteRoles;
                }
                else if (baseTableToFill.Equals("RoleAssignments"))
                {
                    List<SPMPRoleAssignment> siteRolesAssign = new List<SPMPRoleAssignment>();
                    // RoleAssignments ignores version, so it runs even for an unrecognised version
                    // string. The last two arguments are passed as null.
                    SPManagerPlus.siteRoleAssignmentsAndMemberHelper(siteUrl, contentDatabaseId, webAppId, farmId, c, siteRolesAssign, isOnPremise, isServerSide, null, null);
                    return siteRolesAssign;
                }
                else if (baseTableToFill.Equals("ListRoleAssignments"))
                {
                    List<SPMPListRoleAssignment> listRoleAssigns = new List<SPMPListRoleAssignment>();
                    // ListRoleAssignments ignores version, and it passes neither contentDatabaseId
                    // nor webAppId to its helper.
                    SPManagerPlus.listRoleAssignmentInformationHelper(siteUrl, farmId, c, listRoleAssigns, isOnPremise, isServerSide);
                    return listRoleAssigns;
                }
                else if (baseTableToFill.Equals("UserAndPermissions"))
                {
                    List<SPMPUserPermissions> userPermissions = new List<SPMPUserPermissions>();
                    if (version.Equals("sp2013") || version.Equals("sp2016"))
                        SPManagerPlus.userPermissions2013(siteUrl, contentDatabaseId, webAppId, farmId, c, userPermissions, isOnPremise, isServerSide);
                    else if (version.Equals("sp2010"))
                        SPManagerPlus.userPermissions2010(siteUrl, contentDatabaseId, webAppId, farmId, c, userPermissions, isOnPremise, isServerSide);
                    return userPermissions;
                }
                else if (baseTableToFill.Equals("SPMPUserAndGroup"))
                {
                    List<SPMPUserAndGroup> userAndGroups = new List<SPMPUserAndGroup>();
                    if (version.Equals("sp2013") || version.Equals("sp2016"))
                        SPManagerPlus.userAndGroupInformationHelper(siteUrl, farmId, c, userAndGroups, isOnPremise, isServerSide);
                    else if (version.Equals("sp2010"))
                        SPManagerPlus.userAndGroupInformationHelper2010(siteUrl, farmId, c, userAndGroups, isOnPremise, isServerSide);
                    return userAndGroups;
                }
                else if (baseTableToFill.Equals("SiteUsersInformation"))
                {
                    List<SiteUsersInformation> userAndGroups = new List<SiteUsersInformation>();
                    // SiteUsersInformation ignores version and always uses the one helper.
                    SPManagerPlus.siteUsersInformationHelper(siteUrl, contentDatabaseId, webAppId, farmId, c, userAndGroups, isOnPremise, isServerSide);
                    return userAndGroups;
                }
            }
            catch (Exception e)
            {
                log("syncingSharePointDataOnPremise Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace);
            }
            // Reached when no table name matched or an exception was caught above.
            return null;
        }
        /// <summary>
        /// Collects folder records from a OneDrive for Business site's "Documents" library. It
        /// always authenticates as SharePoint Online and never uses the on-premise path.
        /// </summary>
        public static void oneDriveBusinessFoldersInformationHelper(String url, String farmId, CredentialSharePoint c, List<ODBFolders> results)
        {
            try
            {
                log("In oneDriveBusinessFoldersInformationHelper for url: " + url);
                ClientContext ctx = new ClientContext(url);
                ctx = SPManagerPlus.sharepointOnline(ctx, c);
                Microsoft.SharePoint.Client.Site site = ctx.Site;
                // The site Id and the list properties are fetched together by the single
                // ExecuteQuery below. If no list titled "Documents" exists, that call throws and
                // the exception is logged.
                ctx.Load(site, s => s.Id);
                Microsoft.SharePoint.Client.List list = site.RootWeb.Lists.GetByTitle("Documents");
                ctx.Load(list, l => l.Hidden, l => l.Id, l => l.Title, l => l.BaseType);
                ctx.ExecuteQuery();
                CamlQuery camlQueryAllFolders = new CamlQuery();
                // RecursiveAll returns items from every folder level. The filter FSObjType = 1
                // keeps only folder items, and ordering by ID gives a stable sequence.
                camlQueryAllFolders.ViewXml = "<View Scope=\"RecursiveAll\"><Query><Where><Eq><FieldRef Name=\"FSObjType\" /><Value Type=\"Integer\">1</Value></Eq></Where><OrderBy><FieldRef Name='ID' /></OrderBy></Query></View>";
                // The site id is passed as its string form, with the list and query. The query has
                // not run yet at this point.
                SPManagerPlus.oneDriveBusinessFoldersInformation(ctx, farmId, site.Id.ToString(), camlQueryAllFolders, list, results);
            }
            catch (Exception e)
            {
                // Logging the whole exception records its type, message and stack trace in one
                // entry.
                log("oneDriveBusinessFoldersInformationHelper Exception : " + e);
            }
        }
        /// <summary>
        /// Same setup as the folders helper, but it collects document records from the same
        /// "Documents" library.
        /// </summary>
        public static void oneDriveBusinessDocumentsInformationHelper(String url, String farmId, CredentialSharePoint c, List<ODBDocuments> results)
        {
            try
            {
                log("In oneDriveBusinessDocumentsInformationHelper for url: " + url);
                ClientContext ctx = new ClientContext(url);
                ctx = SPManagerPlus.sharepointOnline(ctx, c);
                Microsoft.SharePoint.Client.Site site = ctx.Site;
                ctx.Load(site, s => s.Id);
                Microsoft.SharePoint.Client.List list = site.RootWeb.Lists.GetByTitle("Documents");
                ctx.Load(list, l => l.Hidden, l => l.Id, l => l.Title, l => l.BaseType);
                ctx.ExecuteQuery();
                CamlQuery camlQueryAllFiles = new CamlQuery();
                // Here FSObjType = 0 keeps only file items, across all folder levels.
                camlQueryAllFiles.ViewXml = "<View Scope=\"RecursiveAll\"><Query><Where><Eq><FieldRef Name=\"FSObjType\" /><Value Type=\"Integer\">0</Value></Eq></Where><OrderBy><FieldRef Name='ID' /></OrderBy></Query></View>";
                SPManagerPlus.oneDriveBusinessDocumentsInformation(ctx, farmId, site.Id.ToString(), camlQueryAllFiles, list, results);
            }
            catch (Exception e)
            {
                log("oneDriveBusinessDocumentsInformationHelper Exception : " + e);
            }
        }
        /// <summary>
        /// Same setup again, but it gathers sharing information for every item in the library.
        /// </summary>
        public static void oneDriveBusinessUserSharingHelper(String url, String farmId, CredentialSharePoint c, List<ODBObjectsVsUserSharing> results)
        {
            try
            {
                log("In oneDriveBusinessUserSharingHelper for url: " + url);
                ClientContext ctx = new ClientContext(url);
                ctx = SPManagerPlus.sharepointOnline(ctx, c);
                Microsoft.SharePoint.Client.Site site = ctx.Site;
                ctx.Load(site, s => s.Id);
                Microsoft.SharePoint.Client.List list = site.RootWeb.Lists.GetByTitle("Documents");
                ctx.Load(list, l => l.Hidden, l => l.Id, l => l.Title, l => l.BaseType);
                ctx.ExecuteQuery();
                CamlQuery camlQueryAll = new CamlQuery();
                // This query has no Where clause, so files and folders are both returned,
                // recursively and ordered by ID.
                camlQueryAll.ViewXml = "<View Scope=\"RecursiveAll\"><Query><OrderBy><FieldRef Name='ID' /></OrderBy></Query></View>";
                SPManagerPlus.oneDriveBusinessUserSharingInformation(ctx, farmId, site.Id.ToString(), camlQueryAll, list, results);
            }
            catch (Exception e)
            {
                log("oneDriveBusinessUserSharingHelper Exception : " + e);
            }
        }
        /// <summary>
        /// Lowercases id and drops its first and last characters. For example, "{A1B2}" becomes
        /// "a1b2". A two-character id gives "", and a shorter id makes Substring throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static String getODBParentId(String id)
        {
            String parentId = id.ToLower().Substring(1, id.Length - 2);
            return parentId;
        }
    }
}
