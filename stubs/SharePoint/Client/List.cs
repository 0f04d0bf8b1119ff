// Stand-in for CSOM's lists (see ClientContext.cs): Web.Lists, List, its fields and content types.
// A list's items, files and folders are in ListItem.cs and Folder.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using SharePointWorld;
using W = SharePointWorld;

namespace Microsoft.SharePoint.Client
{
    /// <summary>
    /// Only two of CSOM's BaseType values are named here, whereas CSOM also names values such as
    /// DiscussionBoard, Survey and Issue. Any other base type read from the world casts to an
    /// unnamed number.
    /// </summary>
    public enum BaseType
    {
        GenericList = 0,
        DocumentLibrary = 1,
    }

    public class ListCollection : ClientObjectCollection<List>
    {
        private readonly Web web;

        internal ListCollection(Web web) : base(web.Context, () => web.Data.Lists.Select(l => new List(web.Context, l)).ToList())
        {
            this.web = web;
        }

        public List GetByTitle(string title)
        {
            return new List(Context, () => web.Data.Lists.FirstOrDefault(l => string.Equals(l.Title, title, StringComparison.OrdinalIgnoreCase)),
                "List '" + title + "' does not exist at site with URL '" + Context.Url + "'.");
        }

        public List GetById(Guid id)
        {
            return new List(Context, () => web.Data.Lists.FirstOrDefault(l => l.Id == id),
                "List does not exist.\n\nThe page you selected contains a list that does not exist.  It may have been deleted by another user.");
        }
    }

    public partial class List : SecurableObject
    {
        private readonly string notFound;

        internal List(ClientRuntimeContext context, Func<SPList> resolver, string notFound = null) : base(context, resolver)
        {
            this.notFound = notFound;
        }

        internal List(ClientRuntimeContext context, SPList list) : this(context, () => list)
        {
        }

        internal SPList Data
        {
            get { return (SPList)Resolve(); }
        }

        internal override string NotFoundMessage
        {
            get { return notFound ?? base.NotFoundMessage; }
        }

        internal W.Web WebData
        {
            get { return Ctx.SiteData.WebOf(Data) ?? Ctx.SiteData.RootWeb; }
        }

        internal override SecurableObject ParentScope
        {
            get { return ParentWeb; }
        }

        internal override string ChangeObjectType
        {
            get { return "List"; }
        }

        internal override Guid ChangeWebId
        {
            get { return WebData.Id; }
        }

        internal override Guid ChangeListId
        {
            get { return Data.Id; }
        }

        public Guid Id { get { return Data.Id; } }
        public string Title { get { return Data.Title; } }
        public string Description { get { return Data.Description; } }
        public BaseType BaseType { get { return (BaseType)Data.BaseType; } }
        public bool Hidden { get { return Data.Hidden; } }
        public DateTime Created { get { return Data.Created; } }
        public DateTime LastItemModifiedDate { get { return Data.LastItemModifiedDate; } }
        public DateTime LastItemDeletedDate { get { return Data.LastItemDeletedDate; } }
        public int ItemCount { get { return Data.Items.Count; } }
        public string ImageUrl { get { return Data.ImageUrl; } }
        public string DocumentTemplateUrl { get { return Data.DocumentTemplateUrl; } }
        public bool EnableVersioning { get { return Data.EnableVersioning; } }
        public bool EnableMinorVersions { get { return Data.EnableMinorVersions; } }
        public int MajorWithMinorVersionsLimit { get { return Data.MajorWithMinorVersionsLimit; } }
        public bool EnableAttachments { get { return Data.EnableAttachments; } }
        public bool EnableFolderCreation { get { return Data.EnableFolderCreation; } }
        public bool EnableModeration { get { return Data.EnableModeration; } }
        public bool IrmEnabled { get { return Data.IrmEnabled; } }
        public bool IrmExpire { get { return Data.IrmExpire; } }
        public bool IrmReject { get { return Data.IrmReject; } }
        public bool IsApplicationList { get { return Data.IsApplicationList; } }
        public bool IsCatalog { get { return Data.IsCatalog; } }
        public bool IsPrivate { get { return Data.IsPrivate; } }
        public bool IsSiteAssetsLibrary { get { return Data.IsSiteAssetsLibrary; } }

        public Web ParentWeb
        {
            get { return new Web(Context, () => WebData); }
        }

        public string DefaultViewUrl
        {
            get { return Data.RootFolder + (BaseType == BaseType.DocumentLibrary ? "/Forms/AllItems.aspx" : "/AllItems.aspx"); }
        }

        public Folder RootFolder
        {
            get { return new Folder(Context, () => FolderData.Find(Ctx.SiteData, Data.RootFolder)); }
        }

        public FieldCollection Fields
        {
            get { return new FieldCollection(Context, () => Data.Fields.Select(f => new Field(Context, f))); }
        }

        public ListItemCollection GetItems(CamlQuery query)
        {
            return new ListItemCollection(this, query);
        }

        public ListItem GetItemById(int id)
        {
            return new ListItem(Context, () => Data.Items.FirstOrDefault(i => i.Id == id), () => Data);
        }

        public void Update()
        {
            Ctx.Enqueue(() => LogChange("List", "Update"));
        }

        public void DeleteObject()
        {
            Ctx.Enqueue(() =>
            {
                SPList list = Data;
                LogChange("List", "DeleteObject");
                RecycleBinItemCollection.Recycle(Ctx, SiteCollection.ParentUrl(list.RootFolder), RecycleBinItemType.List);
                WebData.Lists.Remove(list);
            });
        }
    }

    public class FieldCollection : ClientObjectCollection<Field>
    {
        internal FieldCollection(ClientRuntimeContext context, Func<IEnumerable<Field>> items) : base(context, items)
        {
        }
    }

    /// <summary>
    /// Exposes no public properties and stands only for one field's internal name, unlike CSOM's
    /// Field, which has InternalName, Title and the rest.
    /// </summary>
    public class Field : ClientObject<string>
    {
        internal Field(ClientRuntimeContext context, string internalName) : base(context, () => internalName)
        {
        }
    }

    /// <summary>
    /// Only Group is exposed, whereas CSOM's ContentType also has Name, Id, Description and more.
    /// </summary>
    public class ContentType : ClientObject<ContentTypeInfo>
    {
        internal ContentType(ClientRuntimeContext context, Func<ContentTypeInfo> resolver) : base(context, resolver)
        {
        }
        public string Group { get { return Data.Group; } }
    }
}
