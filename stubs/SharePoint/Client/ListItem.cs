// Stand-in for CSOM's list items (see ClientContext.cs): ListItem with the field values the project
// reads, ListItemCollection with paging, and CamlQuery with the CAML the project sends (Scope
// RecursiveAll, <Where><Eq> on one field, <OrderBy> on ID, <RowLimit>).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SharePointWorld;
using W = SharePointWorld;

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// Carries only LookupValue, whereas CSOM's FieldLookupValue also has LookupId.
    /// </summary>
    public class FieldLookupValue
    {
        public string LookupValue { get; set; }
    }

    public class FieldUserValue : FieldLookupValue
    {
        internal static FieldUserValue Of(SiteCollection site, string login)
        {
            SiteUser u = site.FindUser(login);
            return u == null ? null : new FieldUserValue { LookupValue = u.Title };
        }
    }

    public partial class ListItem : SecurableObject
    {
        private readonly Func<SPList> list;

        internal ListItem(ClientRuntimeContext context, Func<W.ListItem> resolver, Func<SPList> list) : base(context, resolver)
        {
            this.list = list;
        }

        internal W.ListItem Data
        {
            get { return (W.ListItem)Resolve(); }
        }

        internal SPList ListData
        {
            get { return list(); }
        }

        internal override SecurableObject ParentScope
        {
            get
            {
                W.ListItem folder = ListData.FolderAt(SiteCollection.ParentUrl(Data.ServerRelativeUrl));
                return folder == null ? (SecurableObject)ParentList : new ListItem(Context, () => folder, list);
            }
        }

        internal override string ChangeObjectType
        {
            get { return "Item"; }
        }

        internal override Guid ChangeWebId
        {
            get { return Ctx.SiteData.WebOf(ListData).Id; }
        }

        internal override Guid ChangeListId
        {
            get { return ListData.Id; }
        }

        internal override int ChangeItemId
        {
            get { return Data.Id; }
        }

        public int Id
        {
            get { return Data.Id; }
        }

        /// <summary>
        /// A field the item lacks gives null here, whereas CSOM's indexer throws for a field that
        /// was not retrieved.
        /// </summary>
        public object this[string fieldName]
        {
            get
            {
                object value;
                return Values(Ctx.SiteData, Data).TryGetValue(fieldName, out value) ? value : null;
            }
        }

        internal static Dictionary<string, object> Values(SiteCollection site, W.ListItem d)
        {
            SPList list = site.ListOf(d);
            string dir = SiteCollection.ParentUrl(d.ServerRelativeUrl);
            W.ListItem parent = list == null ? null : list.FolderAt(dir);
            var children = list == null || d.FSObjType != 1 ? new List<W.ListItem>() : list.ChildrenOf(d.ServerRelativeUrl).ToList();
            int dot = d.Name.LastIndexOf('.');
            var values = new Dictionary<string, object>
            {
                { "ID", d.Id },
                { "Title", d.Title },
                { "FileLeafRef", d.Name },
                { "FileRef", d.ServerRelativeUrl },
                { "ParentUniqueId", (parent != null ? parent.UniqueId : list != null ? list.Id : Guid.Empty).ToString("B").ToUpper() },
                { "File_x0020_Type", d.FSObjType == 0 && dot > 0 ? d.Name.Substring(dot + 1) : null },
                { "FolderChildCount", children.Count(i => i.FSObjType == 1).ToString() },
                { "ItemChildCount", children.Count(i => i.FSObjType == 0).ToString() },
                { "FSObjType", d.FSObjType.ToString() },
                { "Created", d.Created },
                { "Modified", d.Modified },
                { "Author", FieldUserValue.Of(site, d.AuthorLogin) },
                { "Editor", FieldUserValue.Of(site, d.EditorLogin) },
                { "Modified_x0020_By", site.FindUser(d.EditorLogin)?.LoginName ?? d.EditorLogin },
                { "UniqueId", d.UniqueId },
                { "File_x0020_Size", d.Size.ToString() },
            };
            foreach (var extra in d.Extra) values[extra.Key] = extra.Value;
            return values;
        }

        internal static ContentTypeInfo ContentTypeOf(SiteCollection site, W.ListItem d)
        {
            return site.ContentTypes.FirstOrDefault(c => c.Name == d.ContentType);
        }

        public string DisplayName
        {
            get
            {
                W.ListItem d = Data;
                if (ListData.BaseType != 1 || d.FSObjType == 1) return d.FSObjType == 1 ? d.Name : d.Title;
                int dot = d.Name.LastIndexOf('.');
                return dot > 0 ? d.Name.Substring(0, dot) : d.Name;
            }
        }

        public ContentType ContentType
        {
            get { return new ContentType(Context, () => ContentTypeOf(Ctx.SiteData, Data)); }
        }

        public List ParentList
        {
            get { return new List(Context, list); }
        }

        public File File
        {
            get { return new File(Context, () => Data.FSObjType == 0 ? Data : null); }
        }

        public void Update()
        {
            Ctx.Enqueue(() => LogChange("Item", "Update"));
        }

        public void DeleteObject()
        {
            Ctx.Enqueue(() =>
            {
                W.ListItem d = Data;
                SPList l = ListData;
                LogChange("Item", "DeleteObject");
                RecycleBinItemCollection.Recycle(Ctx, SiteCollection.ParentUrl(d.ServerRelativeUrl), RecycleBinItemType.ListItem);
                foreach (W.ListItem gone in l.DescendantsOf(d.ServerRelativeUrl).ToList()) l.Items.Remove(gone);
                l.Items.Remove(d);
                l.LastItemDeletedDate = DateTime.UtcNow;
            });
        }
    }

    public class ListItemCollectionPosition
    {
        public string PagingInfo { get; set; }
    }

    public class CamlQuery
    {
        public string ViewXml { get; set; }
        public ListItemCollectionPosition ListItemCollectionPosition { get; set; }

        public static CamlQuery CreateAllItemsQuery()
        {
            return new CamlQuery { ViewXml = "<View Scope=\"RecursiveAll\">\r\n    <Query>\r\n    </Query>\r\n</View>" };
        }
    }

    public class ListItemCollection : ClientObjectCollection<ListItem>
    {
        private readonly Lazy<Page> page;

        internal class Page
        {
            internal List<W.ListItem> Items;
            internal ListItemCollectionPosition Position;
        }

        internal ListItemCollection(List list, CamlQuery query) : this(list, Select(list, query.ViewXml, query.ListItemCollectionPosition == null ? null : query.ListItemCollectionPosition.PagingInfo))
        {
        }

        private ListItemCollection(List list, Lazy<Page> page)
            : base(list.Context, () => page.Value.Items.Select(i => new ListItem(list.Context, () => i, () => list.Data)))
        {
            this.page = page;
        }

        public ListItemCollectionPosition ListItemCollectionPosition
        {
            get { return page.Value.Position; }
        }

        /// <summary>The items the query selects, read when first used (after the ExecuteQuery), from the query as it was when GetItems was called.</summary>
        private static Lazy<Page> Select(List list, string viewXml, string pagingInfo)
        {
            return new Lazy<Page>(() =>
            {
                SPList l = list.Data;
                SiteCollection site = list.Ctx.SiteData;
                // ViewFields is never read, so every item here carries all of its values whatever
                // the view names.
                XElement view = string.IsNullOrEmpty(viewXml) ? new XElement("View") : XElement.Parse(viewXml);
                IEnumerable<W.ListItem> items = l.DescendantsOf(l.RootFolder);
                // Every <Eq> anywhere under <Where> must hold, even one inside <Or>, and each
                // value is compared as exact text. Other CAML operators are ignored, whereas the
                // server evaluates the whole <Where>.
                foreach (XElement eq in view.Descendants("Where").Descendants("Eq"))
                {
                    string field = (string)eq.Element("FieldRef").Attribute("Name");
                    string value = (string)eq.Element("Value");
                    items = items.Where(i => Convert.ToString(ListItem.Values(site, i)[field]) == value);
                }
                // Items always come back in ascending ID order, and any <OrderBy> in the view is
                // ignored, unlike on the server.
                items = items.OrderBy(i => i.Id);
                if (pagingInfo != null)
                {
                    int last = int.Parse(pagingInfo.Split('&').First(p => p.StartsWith("p_ID=")).Substring(5));
                    items = items.Where(i => i.Id > last);
                }
                var all = items.ToList();
                var result = new Page { Items = all };
                int limit;
                if (int.TryParse((string)view.Element("RowLimit"), out limit) && all.Count > limit)
                {
                    result.Items = all.Take(limit).ToList();
                    result.Position = new ListItemCollectionPosition { PagingInfo = "Paged=TRUE&p_ID=" + result.Items.Last().Id };
                }
                return result;
            });
        }
    }
}
