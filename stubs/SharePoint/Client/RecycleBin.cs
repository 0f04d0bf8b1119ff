// Stand-in for CSOM's recycle bin (see ClientContext.cs): the site collection's deleted lists, items,
// files and folders; a web's recycle bin holds those that were below the web's URL.
using System;
using System.Collections.Generic;
using System.Linq;
using SharePointWorld;
using W = SharePointWorld;

namespace Microsoft.SharePoint.Client
{
    public enum RecycleBinItemType
    {
        None = 0,
        File = 1,
        FileVersion = 2,
        ListItem = 3,
        List = 4,
        Folder = 5,
        FolderWithLists = 6,
        Attachment = 7,
        ListItemVersion = 8,
        CascadeParent = 9,
        Web = 10,
    }

    public class RecycleBinItem : ClientObject<W.RecycleBinItem>
    {
        internal RecycleBinItem(ClientRuntimeContext context, W.RecycleBinItem item) : base(context, () => item)
        {
        }

        public Guid Id { get { return Data.Id; } }
        public string Title { get { return Data.Title; } }
        public RecycleBinItemType ItemType { get { return (RecycleBinItemType)Enum.Parse(typeof(RecycleBinItemType), Data.ItemType); } }
        public string DirName { get { return Data.DirName; } }
        public DateTime DeletedDate { get { return Data.DeletedDate; } }
        public User DeletedBy { get { return File.UserOf(Context, Data.DeletedByLogin); } }
    }

    public class RecycleBinItemCollection : ClientObjectCollection<RecycleBinItem>
    {
        internal RecycleBinItemCollection(ClientRuntimeContext context, Func<IEnumerable<W.RecycleBinItem>> items)
            : base(context, () => items().Select(i => new RecycleBinItem(context, i)))
        {
        }

        /// <summary>Puts a deleted object into the site collection's recycle bin.</summary>
        internal static void Recycle(ClientContext ctx, string title, string itemType, string parentUrl)
        {
            ctx.SiteData.RecycleBin.Add(new W.RecycleBinItem
            {
                Id = Guid.NewGuid(),
                Title = title,
                ItemType = itemType,
                DirName = parentUrl.TrimStart('/'),
                DeletedDate = DateTime.UtcNow,
                DeletedByLogin = ctx.LoginName,
            });
        }
    }

    public partial class Site
    {
        public RecycleBinItemCollection RecycleBin
        {
            get { return new RecycleBinItemCollection(Context, () => Data.RecycleBin); }
        }
    }
}
