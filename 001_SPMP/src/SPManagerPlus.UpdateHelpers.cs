/*
 * Syncs webs, lists and groups of one site collection from the SharePoint change log between two
 * change tokens, using the client object model. Each method opens a ClientContext, loads the site
 * and the change collection in one round trip, and splits the changes into deletions and adds or
 * updates. Both sets are reduced to one entry per object ID, and an ID that was also deleted is
 * dropped from the changed set. The current state of each changed object is appended to the
 * caller's results list, and the deletions are returned as JSON. On any exception the method logs
 * it and returns null, and results may already hold some rows.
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
        /// Deletion record for a web; a list of these is serialized into the JSON that
        /// webInformationUpdate returns.
        /// </summary>
        public class SPMPDeletedWeb
        {
            public Guid webId { get; set; }
            public Guid siteId { get; set; }
            public string farmId { get; set; }
        }

        /// <summary>
        /// Same as webInformationUpdateHelper2010 except that is2010 is false, which selects the
        /// other retrievals and row format.
        /// </summary>
        public static string webInformationUpdateHelper(String url, String contentDatabaseId, String webAppId, String farmId, CredentialSharePoint c,
                List<SPMPWeb> results, Boolean isOnPremise, Boolean isServerSide, String startChangeToken, String endChangeToken)
        {
            return webInformationUpdate(url, contentDatabaseId, webAppId, farmId, c, results, isOnPremise, isServerSide, startChangeToken, endChangeToken, false);
        }

        public static string webInformationUpdateHelper2010(String url, String contentDatabaseId, String webAppId, String farmId, CredentialSharePoint c,
                List<SPMPWeb> results, Boolean isOnPremise, Boolean isServerSide, String startChangeToken, String endChangeToken)
        {
            return webInformationUpdate(url, contentDatabaseId, webAppId, farmId, c, results, isOnPremise, isServerSide, startChangeToken, endChangeToken, true);
        }

        private static string webInformationUpdate(String url, String contentDatabaseId, String webAppId, String farmId, CredentialSharePoint c,
                List<SPMPWeb> results, Boolean isOnPremise, Boolean isServerSide, String startChangeToken, String endChangeToken, bool is2010)
        {
            try
            {
                ClientContext clientContext = getClientContext(url, c.getUserName(), c.getPassword(), isServerSide, isOnPremise);
                Site s = clientContext.Site;
                // Site Id and root web Id are only queued here. Their values arrive with the
                // change collection in the single ExecuteQuery below, and s.Id is then used for
                // the deletion records.
                clientContext.Load(s, n => n.Id, n => n.RootWeb.Id);
                ChangeCollection changes = getChangesFor("Web", clientContext, s, url, startChangeToken, endChangeToken);
                clientContext.Load(changes);
                clientContext.ExecuteQuery();
                // Grouping by WebId keeps only the first delete change per web, so each deleted
                // web is reported once.
                List<ChangeWeb> deletedItemIDs = changes.OfType<ChangeWeb>().Where(t => t.ChangeType == ChangeType.DeleteObject)
                    .GroupBy(t => t.WebId).Select(g => g.First()).ToList();
                // IDs of added or updated webs, without repeats. IDs that also appear among the
                // deletions are excluded, so a web created and then deleted within the range is
                // reported only as deleted and is never loaded.
                List<Guid> changedItemIDs = changes.OfType<ChangeWeb>().Where(t => t.ChangeType == ChangeType.Add || t.ChangeType == ChangeType.Update)
                    .Select(t => t.WebId).Distinct().Where(id => !deletedItemIDs.Any(d => d.WebId == id)).ToList();
                // webRows receives the changed webs loaded with the is2010 retrievals and appends
                // their rows to results.
                webRows(s, getWebByIDs(changedItemIDs, clientContext, webRetrievals(is2010)), url, contentDatabaseId, webAppId, farmId, results, isOnPremise, is2010);
                List<SPMPDeletedWeb> deletedItemsList = deletedItemIDs.Select(d => new SPMPDeletedWeb { webId = d.WebId, siteId = s.Id, farmId = farmId }).ToList();
                SPMP.log("Deleted Webs " + jsonConverter(deletedItemsList));
                // Even with no deletions this returns the JSON of an empty list rather than null;
                // null only signals that an exception was caught.
                return jsonConverter(deletedItemsList);
            }
            catch (Exception ex)
            {
                SPMP.log((is2010 ? "webInformationUpdateHelper2010" : "webInformationUpdateHelper") + " Url " + url + "  Exception : " + ex);
            }
            return null;
        }

        public static string listInformationUpdateHelper(String url, String contentDatabaseId, String webAppId, String farmId, CredentialSharePoint c,
                List<SPMPList> results, Boolean isDocumentLibrary, Boolean isOnPremise, Boolean isServerSide, String startChangeToken, String endChangeToken)
        {
            return listInformationUpdate(url, contentDatabaseId, webAppId, farmId, c, results, isDocumentLibrary, isOnPremise, isServerSide, startChangeToken, endChangeToken, false);
        }

        public static string listInformationUpdateHelper2010(String url, String contentDatabaseId, String webAppId, String farmId, CredentialSharePoint c,
                List<SPMPList> results, Boolean isDocumentLibrary, Boolean isOnPremise, Boolean isServerSide, String startChangeToken, String endChangeToken)
        {
            return listInformationUpdate(url, contentDatabaseId, webAppId, farmId, c, results, isDocumentLibrary, isOnPremise, isServerSide, startChangeToken, endChangeToken, true);
        }

        /// <summary>
        /// Changed lists are grouped by ListId and the first change of each is kept, and that
        /// change supplies the WebId used to find the list's web. Deleted lists are reported
        /// whatever their type, because the hidden and library filter below applies only to changed
        /// lists.
        /// </summary>
        private static string listInformationUpdate(String url, String contentDatabaseId, String webAppId, String farmId, CredentialSharePoint c,
                List<SPMPList> results, Boolean isDocumentLibrary, Boolean isOnPremise, Boolean isServerSide, String startChangeToken, String endChangeToken, bool is2010)
        {
            try
            {
                ClientContext clientContext = getClientContext(url, c.getUserName(), c.getPassword(), isServerSide, isOnPremise);
                Site s = clientContext.Site;
                clientContext.Load(s, n => n.Id);
                ChangeCollection changes = getChangesFor("List", clientContext, s, url, startChangeToken, endChangeToken);
                clientContext.Load(changes);
                clientContext.ExecuteQuery();
                List<ChangeList> deletedItemIDs = changes.OfType<ChangeList>().Where(t => t.ChangeType == ChangeType.DeleteObject)
                    .GroupBy(t => t.ListId).Select(g => g.First()).ToList();
                List<ChangeList> changedItems = changes.OfType<ChangeList>().Where(t => t.ChangeType == ChangeType.Add || t.ChangeType == ChangeType.Update)
                    .GroupBy(t => t.ListId).Select(g => g.First()).Where(t => !deletedItemIDs.Any(d => d.ListId == t.ListId)).ToList();
                // Parent webs are loaded once per distinct WebId, with only Id, Title and
                // ServerRelativeUrl. Then every changed list in each web is visited.
                foreach (Web w in getWebByIDs(changedItems.Select(t => t.WebId).Distinct().ToList(), clientContext, w => w.Id, w => w.Title, w => w.ServerRelativeUrl))
                    foreach (ChangeList t in changedItems.Where(t => t.WebId == w.Id))
                    {
                        List l = w.Lists.GetById(t.ListId);
                        clientContext.Load(l, listRetrievals(is2010));
                        // One round trip is made per changed list, so the call count grows with
                        // the number of changed lists.
                        clientContext.ExecuteQuery();
                        // Hidden lists are skipped. With isDocumentLibrary true only document
                        // libraries are kept, and with false only lists of any other base type.
                        if (!l.Hidden && (l.BaseType == BaseType.DocumentLibrary) == isDocumentLibrary)
                            results.Add(listRow(l, w, s, url, contentDatabaseId, webAppId, farmId, isOnPremise, is2010));
                    }
                List<SPMPDeletedList> deletedItemsList = deletedItemIDs.Select(d => new SPMPDeletedList { listId = d.ListId, webId = d.WebId, siteId = s.Id, farmId = farmId }).ToList();
                SPMP.log("Deleted Lists " + jsonConverter(deletedItemsList));
                return jsonConverter(deletedItemsList);
            }
            catch (Exception ex)
            {
                SPMP.log((is2010 ? "listInformationUpdateHelper2010" : "listInformationUpdateHelper") + " Url " + url + "  Exception : " + ex);
            }
            return null;
        }

        /// <summary>
        /// Has only a 2010 form, since groupRetrievals and groupRow are called with true. MemberAdd
        /// and MemberDelete count as changes, so a membership change reloads the whole group.
        /// Groups belong to the site collection, so every group row and deletion record is tied to
        /// the root web.
        /// </summary>
        public static string groupInformationUpdateHelper2010(String url, String contentDatabaseId, String webAppId, String farmId, CredentialSharePoint c,
                List<SPMPGroup> results, Boolean isOnPremise, Boolean isServerSide, String startChangeToken, String endChangeToken)
        {
            try
            {
                ClientContext clientContext = getClientContext(url, c.getUserName(), c.getPassword(), isServerSide, isOnPremise);
                Site s = clientContext.Site;
                clientContext.Load(s, n => n.Id);
                Web rootWeb = s.RootWeb;
                // Root web fields are queued now and arrive with the change collection in the next
                // ExecuteQuery, before groupRow and the deletion records use them.
                clientContext.Load(rootWeb, w => w.Id, w => w.ServerRelativeUrl, w => w.Title);
                ChangeCollection changes = getChangesFor("Group", clientContext, s, url, startChangeToken, endChangeToken);
                clientContext.Load(changes);
                clientContext.ExecuteQuery();
                List<ChangeGroup> deletedItemIDs = changes.OfType<ChangeGroup>().Where(t => t.ChangeType == ChangeType.DeleteObject)
                    .GroupBy(t => t.GroupId).Select(g => g.First()).ToList();
                List<int> changedItemIDs = changes.OfType<ChangeGroup>()
                    .Where(t => t.ChangeType == ChangeType.Add || t.ChangeType == ChangeType.Update || t.ChangeType == ChangeType.MemberAdd || t.ChangeType == ChangeType.MemberDelete)
                    .Select(t => t.GroupId).Distinct().Where(id => !deletedItemIDs.Any(d => d.GroupId == id)).ToList();
                foreach (Group d in getGroupByIDs(changedItemIDs, clientContext, groupRetrievals(true)))
                    results.Add(groupRow(d, rootWeb, s, url, contentDatabaseId, webAppId, farmId, isOnPremise, true));
                List<SPMPDeletedGroup> deletedItemsList = deletedItemIDs.Select(d => new SPMPDeletedGroup { groupId = d.GroupId, webId = rootWeb.Id, siteId = s.Id, farmId = farmId }).ToList();
                SPMP.log("Deleted Groups " + jsonConverter(deletedItemsList));
                return jsonConverter(deletedItemsList);
            }
            catch (Exception ex)
            {
                SPMP.log("groupInformationUpdateHelper2010 Url " + url + "  Exception : " + ex);
            }
            return null;
        }
    }
}
