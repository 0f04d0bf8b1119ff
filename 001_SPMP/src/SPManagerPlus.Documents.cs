/*
 * Collects document rows and, for documents with unique permissions, one permission row per role
 * assignment. It does this either by a full scan of every visible document library in a site
 * collection, or incrementally from the site's change log between two change tokens. Both paths
 * feed documentInformation, which appends to the caller's documents and permissions lists. The
 * incremental path also returns a JSON array of the documents deleted in that window, and the 2010
 * entry points delegate unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace SPMP
{
    public partial class SPManagerPlus : SPMP
    {
        /// <summary>
        /// One deleted document as serialized into the JSON array returned by
        /// documentInformationUpdateHelper.
        /// </summary>
        public class SPMPDeletedDocument
        {
            public Guid documentId { get; set; }
            public Guid docLibId { get; set; }
            public Guid webId { get; set; }
            public Guid siteId { get; set; }
            public string farmId { get; set; }
        }

        public static void documentInformationHelper(String siteUrl, String farmId, CredentialSharePoint c, List<SPMPDocuments> documents,
                List<SPMPDocumentPermissions> permissions, Boolean isOnPremise, Boolean isServerSide)
        {
            try
            {
                ClientContext ctx = getClientContext(siteUrl, c.getUserName(), c.getPassword(), isServerSide, isOnPremise);
                Site s = ctx.Site;
                // The site Id is only queued here. A later ExecuteQuery fetches it before
                // documentInformation first reads s.Id.
                ctx.Load(s, st => st.Id);
                foreach (Web w in s.myAllWebs(w => w.Id))
                {
                    IEnumerable<List> libraries = ctx.LoadQuery(w.Lists.Where(l => l.BaseType == BaseType.DocumentLibrary && l.Hidden == false));
                    ctx.ExecuteQuery();
                    foreach (List l in libraries)
                    {
                        CamlQuery camlQueryAllFiles = new CamlQuery();
                        // RecursiveAll reaches files inside folders. The FSObjType 0 condition
                        // keeps file entries and drops folder entries, and the result is ordered
                        // by ID.
                        camlQueryAllFiles.ViewXml = "<View Scope=\"RecursiveAll\"><Query><Where><Eq><FieldRef Name=\"FSObjType\" /><Value Type=\"Integer\">0</Value></Eq></Where><OrderBy><FieldRef Name='ID' /></OrderBy></Query></View>";
                        documentInformation(ctx, siteUrl, s.Id, w.Id, l.Id, farmId, getAllItems(ctx, l, camlQueryAllFiles), documents, permissions, isOnPremise);
                    }
                }
            }
            catch (Exception e)
            {
                log("documentInformationHelper Url " + siteUrl + " Exception : " + e);
            }
        }

        public static void documentInformationHelper2010(String siteUrl, String farmId, CredentialSharePoint c, List<SPMPDocuments> documents,
                List<SPMPDocumentPermissions> permissions, Boolean isOnPremise, Boolean isServerSide)
        {
            documentInformationHelper(siteUrl, farmId, c, documents, permissions, isOnPremise, isServerSide);
        }

        /// <summary>
        /// Appends one document row per item. Only items with unique role assignments also get one
        /// permission row per assignment, fetched through roleAssignmentsOf at one extra round trip
        /// per such item. The same unique id is stored as a string in the document row but as a
        /// Guid in the permission row. Any exception, such as a null Created value failing the
        /// DateTime cast, stops the loop, and rows appended before it remain.
        /// </summary>
        public static void documentInformation(ClientContext ctx, String siteUrl, Guid siteId, Guid webId, Guid listId, String farmId, IEnumerable<ListItem> items,
                List<SPMPDocuments> documents, List<SPMPDocumentPermissions> permissions, Boolean isOnPremise)
        {
            try
            {
                foreach (ListItem i in items)
                {
                    // documentLocation joins the scheme, host and port of siteUrl with the item's
                    // server-relative FileRef path. The Created and Modified values become epoch
                    // milliseconds through ConvertToMilliseconds.
                    documents.Add(new SPMPDocuments()
                    {
                        documentId = SPMPCommonFunctions.toString(i["UniqueId"]),
                        docLibId = listId,
                        webId = webId,
                        siteId = siteId,
                        farmId = farmId,
                        title = SPMPCommonFunctions.toString(i["FileLeafRef"]),
                        owner = userValue(i["Author"]),
                        createdDate = ConvertToMilliseconds((DateTime)i["Created"]),
                        modifiedDate = ConvertToMilliseconds((DateTime)i["Modified"]),
                        modifiedBy = SPMPCommonFunctions.toString(i["Modified_x0020_By"]),
                        editor = userValue(i["Editor"]),
                        documentLocation = new Uri(siteUrl).GetLeftPart(UriPartial.Authority) + i["FileRef"],
                        documentSize = SPMPCommonFunctions.toInt(i["File_x0020_Size"]),
                        documentType = SPMPCommonFunctions.toString(i["File_x0020_Type"]),
                        isOnPremise = isOnPremise
                    });
                    if (!i.HasUniqueRoleAssignments)
                        continue;
                    foreach (RoleAssignment r in roleAssignmentsOf(ctx, i))
                        permissions.Add(new SPMPDocumentPermissions()
                        {
                            documentId = SPMPCommonFunctions.toGuid(i["UniqueId"]),
                            listId = listId,
                            webId = webId,
                            siteId = siteId,
                            farmId = farmId,
                            memberId = r.Member.Id,
                            memberTitle = r.Member.Title,
                            memberLoginName = r.Member.LoginName,
                            principalType = r.Member.PrincipalType.ToString(),
                            roleDefinitions = getRoleDefinitionsAppended(r.RoleDefinitionBindings),
                            isOnPremise = isOnPremise
                        });
                }
            }
            catch (Exception e)
            {
                log("documentInformation Exception : " + e);
            }
        }

        /// <summary>
        /// Returns the JSON for the deleted documents, or null when anything fails. Changed
        /// documents are appended to documents and permissions as a side effect.
        /// </summary>
        public static String documentInformationUpdateHelper(String siteUrl, String farmId, CredentialSharePoint c, List<SPMPDocuments> documents,
                List<SPMPDocumentPermissions> permissions, Boolean isOnPremise, Boolean isServerSide, String startChangeToken, String endChangeToken)
        {
            try
            {
                ClientContext ctx = getClientContext(siteUrl, c.getUserName(), c.getPassword(), isServerSide, isOnPremise);
                Site s = ctx.Site;
                ctx.Load(s, st => st.Id);
                // ChangeQuery(false, false) starts with every flag off, so only item additions,
                // updates and deletions are requested. Without an end token the window runs to the
                // latest change.
                ChangeQuery cq = new ChangeQuery(false, false) { Item = true, Add = true, Update = true, DeleteObject = true };
                cq.ChangeTokenStart = new ChangeToken() { StringValue = startChangeToken };
                if (!String.IsNullOrEmpty(endChangeToken))
                    cq.ChangeTokenEnd = new ChangeToken() { StringValue = endChangeToken };
                ChangeCollection changes = s.GetChanges(cq);
                ctx.Load(changes);
                ctx.ExecuteQuery();
                // Several changes to one item collapse to the first by UniqueId. Deletions are
                // taken from any list. An item deleted in the window is dropped from the changed
                // set, so an item updated and then deleted appears only among the deletions.
                List<ChangeItem> deletedItemIDs = changes.OfType<ChangeItem>().Where(t => t.ChangeType == ChangeType.DeleteObject)
                    .GroupBy(t => t.UniqueId).Select(g => g.First()).ToList();
                List<ChangeItem> changedItems = changes.OfType<ChangeItem>().Where(t => t.ChangeType == ChangeType.Add || t.ChangeType == ChangeType.Update)
                    .GroupBy(t => t.UniqueId).Select(g => g.First()).Where(t => !deletedItemIDs.Any(d => d.UniqueId == t.UniqueId)).ToList();
                foreach (ChangeItem t in changedItems)
                {
                    // Each changed item costs one round trip. Only files in visible document
                    // libraries are passed on, so changes to other lists or to folders yield no
                    // rows.
                    List l = s.OpenWebById(t.WebId).Lists.GetById(t.ListId);
                    ListItem i = l.GetItemById(t.ItemId);
                    ctx.Load(l, x => x.BaseType, x => x.Hidden);
                    ctx.Load(i);
                    // documentInformation reads HasUniqueRoleAssignments, so it is requested
                    // explicitly alongside the item's fields.
                    ctx.Load(i, x => x.HasUniqueRoleAssignments);
                    ctx.ExecuteQuery();
                    if (l.BaseType == BaseType.DocumentLibrary && !l.Hidden && SPMPCommonFunctions.toInt(i["FSObjType"]) == 0)
                        documentInformation(ctx, siteUrl, s.Id, t.WebId, t.ListId, farmId, new List<ListItem> { i }, documents, permissions, isOnPremise);
                }
                List<SPMPDeletedDocument> deletedItemsList = deletedItemIDs.Select(d => new SPMPDeletedDocument { documentId = d.UniqueId, docLibId = d.ListId, webId = d.WebId, siteId = s.Id, farmId = farmId }).ToList();
                log("Deleted Documents " + jsonConverter(deletedItemsList));
                return jsonConverter(deletedItemsList);
            }
            catch (Exception e)
            {
                log("documentInformationUpdateHelper Url " + siteUrl + "  Exception : " + e);
            }
            return null;
        }

        public static String documentInformationUpdateHelper2010(String siteUrl, String farmId, CredentialSharePoint c, List<SPMPDocuments> documents,
                List<SPMPDocumentPermissions> permissions, Boolean isOnPremise, Boolean isServerSide, String startChangeToken, String endChangeToken)
        {
            return documentInformationUpdateHelper(siteUrl, farmId, c, documents, permissions, isOnPremise, isServerSide, startChangeToken, endChangeToken);
        }
    }
}
