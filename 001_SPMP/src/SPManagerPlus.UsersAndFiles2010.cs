/*
 * Gathers SharePoint 2010 user and file data through the client object model. The user helper
 * records each user of a site and reports deleted users from the site's change log as JSON. The
 * file helpers walk every folder of a web depth first and record one SPMPFile per file. Each entry
 * helper builds a ClientContext, authenticates it for on-premise or online use, queues loads, and
 * calls ExecuteQuery before reading loaded properties. Results go into lists the caller supplies,
 * and exceptions are logged rather than thrown, so a list can be left partly filled.
 */
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.UserProfiles;
using System;
using System.Collections.Generic;
using System.Linq;
using SPMP;
using System.Management.Automation;
using System.IO;
using System.Security;
using Microsoft.Online.SharePoint.TenantAdministration;
using System.Web.Script.Serialization;
namespace SPMP
{
    public partial class SPManagerPlus : SPMP
    {
        
        /// <summary>
        /// Appends one SPMPUser per user with a positive Id to results and returns the deleted
        /// users as a JSON string, or null if anything throws.
        /// </summary>
        public static String userInformationUpdateHelper2010(string url, string contentDatabaseId, string webAppId, string farmId, SPManagerPlus.CredentialSharePoint c, List<SPMPUser> results, bool isOnPremise, bool isServerSide, string startChangeToken, string endChangeToken)
        {
            try
            {
                ClientContext client = new ClientContext(url);

                // The authentication helpers return the context that is used from here on, so
                // their return value replaces the one created above.
                if (isOnPremise)
                    client = sharepointOnPremise(client, c, isServerSide);
                else
                    client = sharepointOnline(client, c);
                Site site = client.Site;
                // Loads are only queued here; site.Id, the root web's fields and the change
                // collection are all fetched by the single ExecuteQuery below, and none of them
                // may be read before it.
                client.Load(site, s => s.Id);
               
                Web rootWeb = site.RootWeb;
                client.Load(rootWeb,w=>w.Id,w=>w.ServerRelativeUrl,w=>w.Title);
                // Passes the type name "User" and both change tokens to getChangesFor, which also
                // receives the context and site the loads were queued on.
                ChangeCollection userChanges = getChangesFor("User",client,site,url,startChangeToken,endChangeToken);
                client.Load(userChanges);
                client.ExecuteQuery();
                String serverUrl = new Uri(url).GetLeftPart(UriPartial.Authority);

                // Keeps only DeleteObject changes and the first record per UserId, so three delete
                // entries for user 7 and one for user 9 give two records.
                var groupedChanges = (from t in userChanges
                                      where t.ChangeType == ChangeType.DeleteObject
                                      select t as ChangeUser).GroupBy(u => u.UserId).Select(x => x.First()).ToList();

                var distinctUserIdsToDelete = (from t in userChanges
                                              where t.ChangeType == ChangeType.DeleteObject
                                               select t as ChangeUser).GroupBy(u => u.UserId).Select(x => x.First()).Select(u=>u.UserId).ToList();

                var distinctUserIdsToInsertOrUpdate = (from t in userChanges
                                                      where t.ChangeType == ChangeType.Add || t.ChangeType == ChangeType.Update
                                                      select t as ChangeUser).GroupBy(u => u.UserId).Select(x => x.First()).Select(u => u.UserId).Where(x => !distinctUserIdsToDelete.Contains(x)).ToList();

                var users = site.mySiteUsers(
                    u => u.Id, u => u.Email, u => u.LoginName, u => u.Title);
                // Ids of zero or below are skipped; ToList takes a snapshot before the loop.
                foreach (var user in users.Where(u=>u.Id>0).ToList())
                {
                    // Each user also causes an IsUserSiteAdmin call and a getUsersGroups call on
                    // the same client, so the work grows with the number of users.
                    SPMPUser spmpUser = new SPMPUser()
                    {
                        contentDatabaseId = contentDatabaseId,
                        webApplicationId = webAppId,
                        farmId = farmId,
                        webTitle = rootWeb.Title,
                        webUrl = serverUrl + rootWeb.ServerRelativeUrl,
                        webId = rootWeb.Id,
                        userId = user.Id,
                        siteId = site.Id,
                        email = user.Email,
                        isSiteAdmin = IsUserSiteAdmin(client, user.Id),
                        loginName = user.LoginName,
                        title = user.Title,
                        groupsCount = getUsersGroups(user.Id, client).Count(),
                        isOnPremise = isOnPremise
                        
                    };
                    results.Add(spmpUser);
                }
                List<SPMPDeletedUser> deletedUsers = new List<SPMPDeletedUser>();
                foreach (var deletedUser in groupedChanges)
                {
                    // siteId comes from the change record itself, not from the site loaded above.
                    SPMPDeletedUser user = new SPMPDeletedUser()
                    {
                        userId = deletedUser.UserId,
                        siteId = deletedUser.SiteId,
                        farmId = farmId
                    };
                    deletedUsers.Add(user);
                }
                log("Deleted Users " + jsonConverter(deletedUsers));
                // The list is serialized twice, once for the log and once for the return value.
                return jsonConverter(deletedUsers);
                
            }
            catch (Exception ex)
            {
                // Users added to results before the failure stay there, and the method then
                // returns null.
                log("userInformationUpdateHelper2010 Url " + url + "  Exception : " + ex);
            }
            return null;
        }

        ///////////////////////////////////////////////////////////////// File Methods  ///////////////////////////////////////////
        public static void fileInformation2010(ClientContext client, string webTitle, Guid webId, Guid siteId, string contentDatabaseId, string webAppId, string farmId, string folderName,
         FileCollection files, List<SPMPFile> results, bool isOnPremise)
        {
            // For each file in the collection, loads its properties plus author, editor and
            // versions, then appends an SPMPFile to results.
            try
            {
                foreach (Microsoft.SharePoint.Client.File f in files)
                {
                    client.Load(f);
                    // Author, ModifiedBy and Versions must be requested explicitly because the
                    // LoginName values and Versions.Count are read below; ExecuteQuery runs once
                    // per file, so each file costs a round trip.
                    client.Load(f, ff => ff.Author, ff => ff.ModifiedBy, ff => ff.Versions);
                    client.ExecuteQuery();
                    double timeCreated = ConvertToMilliseconds(f.TimeCreated);
                    double timeLastModified = ConvertToMilliseconds(f.TimeLastModified);
                    SPMPFile spf = new SPMPFile()
                    {
                        contentDatabaseId = contentDatabaseId,
                        webApplicationId = webAppId,
                        farmId = farmId,
                        webTitle = webTitle,
                        webId = webId,
                        siteId = siteId,
                        folderName = folderName,
                        authorLoginName = f.Author.LoginName,
                        checkInComment = f.CheckInComment,
                        eTag = f.ETag,
                        isExist = f.Exists,
                        majorVersion = f.MajorVersion,
                        minorVersion = f.MinorVersion,
                        modifiedBy = f.ModifiedBy.LoginName,
                        name = f.Name,
                        serverRelativeUrl = f.ServerRelativeUrl,
                        timeCreated = timeCreated,
                        timeLastModified = timeLastModified,
                        title = f.Title,
                        UIVersion = f.UIVersion,
                        UIVersionLabel = f.UIVersionLabel,
                        versionsCount = f.Versions.Count,
                        isOnPremise = isOnPremise
                    };
                    results.Add(spf);
                }
            }
            catch (Exception e)
            {
                // An exception ends this loop, but files already appended remain in results and
                // the caller carries on.
                log("fileInformation2010 Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace);
            }
        }

        /// <summary>
        /// Recursively walks a folder collection depth first, recording each folder's files before
        /// descending into its subfolders.
        /// </summary>
        public static void folderFileInformation2010(ClientContext client, string webTitle, Guid webId, Guid siteId, string contentDatabaseId, string webAppId, string farmId,
            FolderCollection folders, List<SPMPFile> results, bool isOnPremise)
        {
            try
            {
                // An empty collection returns at once, which also ends the recursion at leaf
                // folders.
                if (folders.Count == 0)
                    return;
                foreach (Folder folder in folders)
                {
                    client.Load(folder);
                    client.Load(folder, f => f.Files, f => f.Folders);
                    client.ExecuteQuery();
                    // folderName receives only this folder's own Name, not its path, so files in
                    // equally named folders at different depths share the same value.
                    fileInformation2010(client, webTitle, webId, siteId, contentDatabaseId, webAppId, farmId, folder.Name, folder.Files, results, isOnPremise);
                    if (folder.Folders.Count != 0)
                    {
                        // Recursion happens only when subfolders exist; an exception inside a
                        // nested call is logged there, so the remaining folders at this level are
                        // still processed.
                        folderFileInformation2010(client, webTitle, webId, siteId, contentDatabaseId, webAppId, farmId, folder.Folders, results, isOnPremise);
                    }
                }

            }
            catch (Exception e)
            {
                log("folderFileInformation2010 Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace);
            }
        }

        /// <summary>
        /// Entry point for file collection. It connects to the web at url and feeds every top-level
        /// folder and its subtree into results.
        /// </summary>
        public static void fileInformationHelper2010(String url, string contentDatabaseId, string webAppId, string farmId, SPManagerPlus.CredentialSharePoint c, List<SPManagerPlus.SPMPFile> results, bool isOnPremise, bool isServerSide)
        {

            try
            {
                ClientContext client = new ClientContext(url);

                if (isOnPremise)
                    client = sharepointOnPremise(client, c, isServerSide);
                else
                    client = sharepointOnline(client, c);


                Web web = client.Web;
                Site site = client.Site;
                client.Load(site, s => s.Id);
                client.Load(web);
                // The web's Folders collection has to be loaded explicitly for the loop below to
                // enumerate it; web.Title and web.Id come from the full load of the web.
                client.Load(web, w => w.Folders);
                client.ExecuteQuery();

                // Mirrors folderFileInformation2010 for the top level, except that the web's own
                // title and ids are passed down to every file record.
                foreach (Folder folder in web.Folders)
                {
                    client.Load(folder);
                    client.Load(folder, f => f.Files, f => f.Folders);
                    client.ExecuteQuery();
                    fileInformation2010(client, web.Title, web.Id, site.Id, contentDatabaseId, webAppId, farmId, folder.Name, folder.Files, results, isOnPremise);
                    if (folder.Folders.Count != 0)
                    {
                        folderFileInformation2010(client, web.Title, web.Id, site.Id, contentDatabaseId, webAppId, farmId, folder.Folders, results, isOnPremise);
                    }
                }
            }
            catch (Exception e)
            {
                // A failure here stops the remaining top-level folders, while files recorded so
                // far stay in results.
                log("fileInformationHelper2010 Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace);
            }
        }
    }

}
