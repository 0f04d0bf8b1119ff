/*
 * Collects SharePoint group, user and folder information for a site and writes the collected
 * records to a table file. The two sync entry points build a credential, pick a helper from the
 * version string and from whether a last change token was supplied, and hand it a shared results
 * list that `fileWrite` serialises afterwards with the given column separator. With a token, the
 * delta helpers read only changes between the two tokens. The user delta helper returns the
 * deleted users as JSON, which the entry point passes back to its caller. `folderInformation`
 * walks a folder tree recursively, adding one record per folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.UserProfiles;
using System.Management.Automation;
using System.Collections.ObjectModel;
using Microsoft.Online.SharePoint.TenantAdministration;
namespace SPMP
{
    public partial class SPManagerPlus:SPMP
    {
      /// <summary>
      /// Maps the version string to a helper: "sp2016" and "sp2013" share one path with the
      /// on-premise flag set, "sp2010" uses the 2010 helpers, and "online" uses the shared helpers
      /// with the flag cleared. Any other version string matches no case, so an empty list is
      /// written and an empty string is returned.
      /// </summary>
      public static string syncingSPMPGroup(String siteUrl, String userName, String password, String baseTableToFill, String contentDatabaseId, String webAppId, String farmId, String version,bool isServerSide,String lastChangeToken,String currentChangeToken,String columnSeparator)
      {
          log("Group Sync begins for "+siteUrl);
            List<SPMPGroup> results = new List<SPMPGroup>();
            // Starts as an empty string, not null, so a full read returns "" while any exception
            // caught below returns null.
            string changes = "";
            try
            {
                SPMP.CredentialSharePoint c = new SPMP.CredentialSharePoint();
                c.setUserName(userName);
                c.setPassword(password);
                switch (version)
                {
                    case "sp2016":
                    case "sp2013":
                        // A null or empty last change token means no earlier sync point exists, so
                        // the full read runs instead of the delta read.
                        if (lastChangeToken != null && !lastChangeToken.Equals(""))
                        {

                            log("Sync proceeds with groupInformationUpdateHelper start-" + lastChangeToken + " end-" + currentChangeToken);
                            changes = groupInformationUpdateHelper(siteUrl, contentDatabaseId, webAppId, farmId, c, results, true,isServerSide,lastChangeToken, currentChangeToken);
                        }
                       else
                        {
                            log("Sync proceeds with groupInformationHelper");
                            groupInformationHelper(siteUrl, contentDatabaseId, webAppId, farmId, c, results, true, isServerSide);
                        }
                        break;
                    // The 2010 helpers take the same arguments as the shared ones, with the
                    // on-premise flag always true.
                    case "sp2010":
                        if (lastChangeToken != null && !lastChangeToken.Equals(""))
                        {
                            log("Sync proceeds with groupInformationUpdateHelper start-" + lastChangeToken + " end-" + currentChangeToken);
                            changes = groupInformationUpdateHelper2010(siteUrl, contentDatabaseId, webAppId, farmId, c, results, true, isServerSide, lastChangeToken, currentChangeToken);
                        }
                        else
                        {
                            log("Sync proceeds with groupInformationHelper");
                            groupInformationHelper2010(siteUrl, contentDatabaseId, webAppId, farmId, c, results, true, isServerSide);
                        }
                        break;
                    // Online sites pass false as the on-premise flag, which the helpers use to
                    // pick online authentication.
                    case "online":
                        if (lastChangeToken != null && !lastChangeToken.Equals(""))
                        {

                            log("Sync proceeds with groupInformationUpdateHelper start-" + lastChangeToken + " end-" + currentChangeToken);
                            changes = groupInformationUpdateHelper(siteUrl, contentDatabaseId, webAppId, farmId, c, results, false,isServerSide,lastChangeToken, currentChangeToken);
                        }
                        else
                        {
                            log("Sync proceeds with groupInformationHelper");
                            groupInformationHelper(siteUrl, contentDatabaseId, webAppId, farmId, c, results, false, isServerSide);
                        }
                            break;
                }
                // Runs after every branch, including an unmatched version, so the file is written
                // even when the list is empty.
                fileWrite(results,baseTableToFill,columnSeparator);
                return changes;
            }
            catch (Exception e)
            {
                log("SPMP.SPManagerPlus.syncingSPMPGroup "+e);
            }
            return null;
      }
      /// <summary>
      /// Appends a record for each user added or updated between the two change tokens to results,
      /// and returns the users deleted in that window as JSON. Returns null if anything throws, by
      /// which point results may already hold some entries.
      /// </summary>
      public static string userInformationUpdateHelper(String url, String contentDatabaseId, String webAppId, String farmId, CredentialSharePoint c, List<SPMPUser> results, bool isOnPremise,bool isServerSide, string startChangeToken, string endChangeToken)
      {
          try
          {
              // Get deleted data (IDs)
              ClientContext mycontext = new ClientContext(url);
              // The server-side flag is only passed on the on-premise path; online connections
              // ignore it.
              if (isOnPremise)
                  mycontext = sharepointOnPremise(mycontext, c, isServerSide);
              else
                  mycontext = sharepointOnline(mycontext, c);
              Site site = mycontext.Site;
              mycontext.Load(site, s => s.Id);
              Web rootWeb = site.RootWeb;
              mycontext.Load(rootWeb, w => w.Id, w => w.Url, w => w.Title);
              // The change collection is built here but not fetched until the query below runs.
              ChangeCollection userChanges = getChangesFor("User", mycontext, site, url, startChangeToken, endChangeToken);
              mycontext.Load(userChanges);
              // This single round trip fills the site Id, the root web's Id, Url and Title, and
              // the change collection that every later step reads.
              mycontext.ExecuteQuery();
              // Each query keeps one change per UserId, so a user deleted twice yields one entry.
              // A user with both an Add and a DeleteObject in the window, say id 5, appears only
              // in the delete list, because the created-or-updated IDs drop any ID already marked
              // for deletion.
              var deletedUsers = userChanges
              .Select(x => x as ChangeUser)
              .Where(t => t.ChangeType == ChangeType.DeleteObject)                   /// nur Benutzer, die im Zeitraum gelöscht wurden
              .GroupBy(u => u.UserId)
              .Select(x => x.First()).ToList();
              // alle (distinct) IDs der zu löschenden Benutzer
              List<int> distinctUserIdsToDelete = userChanges
              .Select(x => x as ChangeUser)
              .Where(t => t.ChangeType == ChangeType.DeleteObject)                   /// nur Benutzer, die im Zeitraum gelöscht wurden
              .GroupBy(u => u.UserId)
              .Select(x => x.First())
              .Select(u => u.UserId)
              .ToList();

              // Get created or updated data (IDs)
              var createdOrUpdatedEntities = userChanges
                .Select(x => x as ChangeUser)
                .Where(t => t.ChangeType == ChangeType.Add || t.ChangeType == ChangeType.Update)    /// nur Benutzer, die im Zeitraum erstellt oder geupdated wurden
                .GroupBy(u => u.UserId)
                .Select(x => x.First())
                .Select(u => u.UserId)
                .Where(x => !distinctUserIdsToDelete.Contains(x)).ToList();     // filter alle IDs aus dieser Liste, die bereits in der Liste für die zu löschenden IDs sind
                                                                                // Betrifft hier vor allem UPDATEs, die bei einem Verstecken in den Site Collection Permissions bzw. einem Löschen aus einer Gruppe auftritt

              // Get data for created or updated entities
              List<User> users = getUserByIDs(createdOrUpdatedEntities, mycontext,
                  u => u.Id,
                  u => u.Email,
                  u => u.IsHiddenInUI,
                  u => u.IsSiteAdmin,
                  u => u.LoginName,
                  u => u.Title,
                  u => u.Groups);

              // Write all changes to List 
              foreach (var user in users)
              {
                  // Every user record gets the root web's title, id and url and the site id loaded
                  // earlier, not data from a subweb. `groupsCount` depends on `Groups` being among
                  // the properties requested from `getUserByIDs`.
                  SPMPUser u = new SPMPUser
                  {
                      contentDatabaseId = contentDatabaseId,
                      webApplicationId = webAppId,
                      farmId = farmId,
                      webTitle = rootWeb.Title,
                      webId = rootWeb.Id,
                      webUrl = rootWeb.Url,
                      userId = user.Id,
                      siteId = site.Id,
                      email = user.Email,
                      isHiddenInUI = user.IsHiddenInUI,
                      isSiteAdmin = user.IsSiteAdmin,
                      loginName = user.LoginName,
                      title = user.Title,
                      groupsCount = user.Groups.Count,
                      isOnPremise = isOnPremise,
                  };
                  // Adds to the caller's list; the caller writes it to the file after this method
                  // returns.
                  results.Add(u);

              }

              // Deleted users can no longer be fetched, so each record carries only the user id
              // and site id taken from the change entry, plus the farm id.
              List<SPMPDeletedUser> deletedUsersResults = new List<SPMPDeletedUser>();
              foreach (var deletedUser in deletedUsers)
              {
                  SPMPDeletedUser du = new SPMPDeletedUser
                  {
                      userId = deletedUser.UserId,
                      siteId = deletedUser.SiteId,
                      farmId = farmId
                  };
                  deletedUsersResults.Add(du);
              }

              log("Deleted Users " + jsonConverter(deletedUsersResults));

              // This JSON becomes the `changes` value that `syncingSPMPUser` returns to its
              // caller.
              return jsonConverter(deletedUsersResults);
          }
          catch (Exception e)
          {
              log("userInformationUpdateHelper Url " + url + "  Exception : " + e);
          }

          // The caller cannot tell a failure here from a failure of its own, since both end as a
          // null return.
          return null;
      }
      /// <summary>
      /// Follows the same version and token dispatch as the group sync, but the "sp2010" delta path
      /// uses `userInformationUpdateHelper2010`. On a delta read the returned string is whatever
      /// the update helper produced, so a helper that failed internally yields null here too.
      /// </summary>
      public static string syncingSPMPUser(String siteUrl, String userName, String password, String baseTableToFill, String contentDatabaseId, String webAppId, String farmId, String version, bool isServerSide, string lastChangeToken, string currentChangeToken,String columnSeparator)
      {
            log("User Sync begins for "+siteUrl);
            List<SPMPUser> results = new List<SPMPUser>();
          string changes="";

            try
            {
                CredentialSharePoint c = new CredentialSharePoint();
                c.setUserName(userName);
                c.setPassword(password);
                switch (version)
                {
                    case "sp2016":
                    case "sp2013":
                        if (lastChangeToken != null && !lastChangeToken.Equals(""))
                        {
                            
                            log("Sync proceeds with userInformationUpdateHelper start-" + lastChangeToken + " end-" + currentChangeToken);
                            changes = userInformationUpdateHelper(siteUrl, contentDatabaseId, webAppId, farmId, c, results, true, isServerSide, lastChangeToken, currentChangeToken);
                        }
                        else
                        {
                            log("Sync proceeds with userInformationHelper");
                            userInformationHelper(siteUrl, contentDatabaseId, webAppId, farmId, c, results, true, isServerSide);
                        }
                        break;

                    case "sp2010":
                        if (lastChangeToken != null && !lastChangeToken.Equals(""))
                        {
                            
                            log("Sync proceeds with userInformationUpdateHelper2010 start-" + lastChangeToken + " end-" + currentChangeToken);
                            changes = userInformationUpdateHelper2010(siteUrl, contentDatabaseId, webAppId, farmId, c, results, true, isServerSide, lastChangeToken, currentChangeToken);
                        }
                        else
                        {
                            log("Sync proceeds with userInformationHelper2010");
                            userInformationHelper2010(siteUrl, contentDatabaseId, webAppId, farmId, c, results, true, isServerSide);
                        }
                        break;

                    case "online":
                        if (lastChangeToken != null && !lastChangeToken.Equals(""))
                        {
                               log("Sync proceeds with userInformationUpdateHelper start-" + lastChangeToken + " end-" + currentChangeToken);
                            changes = userInformationUpdateHelper(siteUrl, contentDatabaseId, webAppId, farmId, c, results, false, isServerSide, lastChangeToken, currentChangeToken);
                        }
                        else
                        {
                            log("Sync proceeds with userInformationHelper");
                            userInformationHelper(siteUrl, contentDatabaseId, webAppId, farmId, c, results, false, isServerSide);
                        }
                        break;
                }
                // Also runs when a delta helper returned null after catching its own exception, so
                // any records it added before failing are still written.
                fileWrite(results, baseTableToFill, columnSeparator);
                // return changes für Delta Updates (einzelne UserIDs), sonst NULL
                return changes;
            }
            catch (Exception e)
            {
                log("SPMP.SPManagerPlus.syncingSPMPUser "+e);
            }
            return null;
      }
      /// <summary>
      /// Walks the tree depth first, so results come out in pre-order. For example, siblings A and
      /// B, where A holds A1, give A, A1, B. The caller must have loaded `folders` already, because
      /// its `Count` is read before anything here loads it.
      /// </summary>
      public static void folderInformation(ClientContext client, String webTitle, Guid webId, Guid siteId, String contentDatabaseId, String webAppId, String farmId, FolderCollection folders, List<SPMPFolder> results,bool isOnPremise)
      {
          // The try wraps the whole loop, so an exception stops the remaining folders at this
          // level. A failure inside a recursive call is caught by that call, and the parent then
          // carries on with its next folder.
          try{
          if (folders.Count == 0)
              return;
          foreach (Folder folder in folders)
          {

              // The first load fetches the folder's scalar properties (Name, ItemCount,
              // ServerRelativeUrl). The second adds the parent folder, files and subfolders that
              // the record and the recursion read.
              client.Load(folder);
              client.Load(folder, f => f.ParentFolder, f => f.Files, f => f.Folders);
              // Runs one round trip per folder, so the number of server calls grows with the
              // number of folders in the tree.
              client.ExecuteQuery();
              SPMPFolder newFolder = new SPMPFolder
              {
                  contentDatabaseId = contentDatabaseId,
                  webApplicationId = webAppId,
                  farmId = farmId,
                  webTitle = webTitle,
                  webId = webId,
                  siteId = siteId,
                  name = folder.Name,
                  parentFolderName = folder.ParentFolder.Name,
                  filesCount = folder.Files.Count,
                  itemCount = folder.ItemCount,
                  serverRelativeUrl = folder.ServerRelativeUrl,
                  isOnPremise = isOnPremise
              };
              results.Add(newFolder);
              // `Folders` was loaded with the folder just above, so its `Count` can be read here;
              // the recursion ends at folders with no subfolders.
              if (folder.Folders.Count != 0)
              {
                  folderInformation(client, webTitle, webId, siteId, contentDatabaseId, webAppId, farmId, folder.Folders, results,isOnPremise);
              }
          }
          }catch (Exception e)
          {
              // Nothing is rethrown, so the caller keeps the records added before the failure.
              log("folderInformation Exception \n Message : " + e.Message + " \n Stacktrace : " + e.StackTrace);
          }

      }
    }
}
