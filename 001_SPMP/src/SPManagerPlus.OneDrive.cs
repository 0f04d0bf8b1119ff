/*
 * Collects OneDrive for Business folders, documents and per-item sharing entries from a SharePoint
 * list through the client object model, and appends records to lists the caller owns. Each
 * collector gets every row from getAllItems, which pages the query 1000 rows per round trip, then
 * maps list fields into the record types. Failures are logged and swallowed, so results keeps
 * whatever was added before the failure and the caller gets no error signal.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint.Client;

namespace SPMP
{
    public partial class SPManagerPlus : SPMP
    {
        public static void oneDriveBusinessFoldersInformation(ClientContext ctx, String farmId, String siteId, CamlQuery camlQuery, List list, List<ODBFolders> results)
        {
            try
            {
                // getAllItems returns null on failure; this foreach then throws into the catch and
                // results is left unchanged. The (DateTime) casts throw when Created or Modified
                // is missing, which ends the loop but keeps the rows already added.
                foreach (ListItem i in getAllItems(ctx, list, camlQuery))
                    results.Add(new ODBFolders()
                    {
                        folderId = SPMPCommonFunctions.toString(i["UniqueId"]),
                        siteId = siteId,
                        farmId = farmId,
                        parentFolderId = getODBParentId(SPMPCommonFunctions.toString(i["ParentUniqueId"])),
                        folderTitle = SPMPCommonFunctions.toString(i["FileLeafRef"]),
                        owner = userValue(i["Author"]),
                        created = ConvertToMilliseconds((DateTime)i["Created"]),
                        modified = ConvertToMilliseconds((DateTime)i["Modified"]),
                        modifiedby = SPMPCommonFunctions.toString(i["Modified_x0020_By"]),
                        editor = userValue(i["Editor"]),
                        serverRelativeUrl = SPMPCommonFunctions.toString(i["FileRef"]),
                        subfolderCount = SPMPCommonFunctions.toInt(i["FolderChildCount"]),
                        documentCount = SPMPCommonFunctions.toInt(i["ItemChildCount"])
                    });
            }
            catch (Exception e)
            {
                log("oneDriveBusinessFoldersInformation Exception : " + e);
            }
        }

        /// <summary>
        /// Same flow and failure behaviour as the folder collector. Size and extension come from
        /// File_x0020_Size and File_x0020_Type.
        /// </summary>
        public static void oneDriveBusinessDocumentsInformation(ClientContext ctx, String farmId, String siteId, CamlQuery camlQuery, List list, List<ODBDocuments> results)
        {
            try
            {
                foreach (ListItem i in getAllItems(ctx, list, camlQuery))
                    results.Add(new ODBDocuments()
                    {
                        documentId = SPMPCommonFunctions.toString(i["UniqueId"]),
                        siteId = siteId,
                        farmId = farmId,
                        parentFolderId = getODBParentId(SPMPCommonFunctions.toString(i["ParentUniqueId"])),
                        documentTitle = SPMPCommonFunctions.toString(i["FileLeafRef"]),
                        owner = userValue(i["Author"]),
                        created = ConvertToMilliseconds((DateTime)i["Created"]),
                        modified = ConvertToMilliseconds((DateTime)i["Modified"]),
                        modifiedby = SPMPCommonFunctions.toString(i["Modified_x0020_By"]),
                        editor = userValue(i["Editor"]),
                        serverRelativeUrl = SPMPCommonFunctions.toString(i["FileRef"]),
                        documentSize = SPMPCommonFunctions.toLong(i["File_x0020_Size"]),
                        fileExtension = SPMPCommonFunctions.toString(i["File_x0020_Type"])
                    });
            }
            catch (Exception e)
            {
                log("oneDriveBusinessDocumentsInformation Exception : " + e);
            }
        }

        public static void oneDriveBusinessUserSharingInformation(ClientContext ctx, String farmId, String siteId, CamlQuery camlQuery, List list, List<ODBObjectsVsUserSharing> results)
        {
            try
            {
                foreach (ListItem i in getAllItems(ctx, list, camlQuery))
                {
                    // Skips items that inherit permissions. This flag can be read only because
                    // getAllItems loads it explicitly.
                    if (!i.HasUniqueRoleAssignments)
                        continue;
                    // Adds one record per role assignment, so an item shared with three principals
                    // gives three rows. FSObjType 1 marks a folder; any other value is reported as
                    // a document.
                    foreach (RoleAssignment r in roleAssignmentsOf(ctx, i))
                        results.Add(new ODBObjectsVsUserSharing()
                        {
                            objectId = SPMPCommonFunctions.toString(i["UniqueId"]),
                            objectType = SPMPCommonFunctions.toInt(i["FSObjType"]) == 1 ? "Folder" : "Document",
                            siteId = siteId,
                            farmId = farmId,
                            objectTitle = SPMPCommonFunctions.toString(i["FileLeafRef"]),
                            parentObjectId = getODBParentId(SPMPCommonFunctions.toString(i["ParentUniqueId"])),
                            userLoginName = r.Member.LoginName,
                            userTitle = r.Member.Title,
                            userPrincipalType = r.Member.PrincipalType.ToString(),
                            roleDefinitions = getRoleDefinitionsAppended(r.RoleDefinitionBindings)
                        });
                }
            }
            catch (Exception e)
            {
                log("oneDriveBusinessUserSharingInformation Exception : " + e);
            }
        }

        public static List<ListItem> getAllItems(ClientContext ctx, List list, CamlQuery camlQuery)
        {
            try
            {
                List<ListItem> items = new List<ListItem>();
                // Adds a 1000-row limit to the caller's query in place, so ViewXml still holds it
                // after return. If the text has no closing View tag, Replace changes nothing and
                // no limit is added.
                camlQuery.ViewXml = camlQuery.ViewXml.Replace("</View>", "<RowLimit>1000</RowLimit></View>");
                do
                {
                    ListItemCollection page = list.GetItems(camlQuery);
                    // ListItemCollectionPosition is loaded to find the next page.
                    // HasUniqueRoleAssignments is requested because it is not among the default
                    // properties.
                    ctx.Load(page, p => p.ListItemCollectionPosition, p => p.IncludeWithDefaultProperties(i => i.HasUniqueRoleAssignments));
                    ctx.ExecuteQuery();
                    items.AddRange(page);
                    // The loop stops when the server returns no position, after the last page. For
                    // 2500 rows that is three round trips of 1000, 1000 and 500 rows.
                    camlQuery.ListItemCollectionPosition = page.ListItemCollectionPosition;
                } while (camlQuery.ListItemCollectionPosition != null);
                return items;
            }
            catch (Exception e)
            {
                log("getAllItems Exception : " + e);
            }
            // Any failure drops the pages already fetched and returns null, not a partial list.
            return null;
        }

        public static string userValue(object fieldValue)
        {
            try
            {
                // Returns the LookupValue of a user field. A null field gives null; a value that
                // is not a FieldUserValue fails the cast, is caught, and also gives null.
                return fieldValue == null ? null : ((FieldUserValue)fieldValue).LookupValue;
            }
            catch (Exception e)
            {
                log("userValue Exception : " + e);
            }
            return null;
        }
    }
}
