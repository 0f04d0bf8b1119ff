// Stand-in for CSOM's recycle bin (see ClientContext.cs): the site collection's deleted lists, items,
// files and folders; a web's recycle bin holds those that were below the web's URL.
using System;
using System.Collections.Generic;
using System.Linq;
using SharePointWorld;
using W = SharePointWorld;

namespace Microsoft.SharePoint.Client
{
    public class RecycleBinItem : ClientObject<W.RecycleBinItem>
    {
        internal RecycleBinItem(ClientRuntimeContext context, W.RecycleBinItem item) : base(context, () => item)
        {
        }

        public DateTime DeletedDate { get { return Data.DeletedDate; } }

        public RecycleBinItemType ItemType { get { return Enum.TryParse(Data.ItemType, out RecycleBinItemType t) ? t : RecycleBinItemType.None; } }
    }

    /// <summary>
    /// Four of the values of CSOM's RecycleBinItemType, which also has File, Folder and others.
    /// </summary>
    public enum RecycleBinItemType { None = 0, ListItem = 3, List = 4, Web = 10 }

    public class RecycleBinItemCollection : ClientObjectCollection<RecycleBinItem>
    {
        internal RecycleBinItemCollection(ClientRuntimeContext context, Func<IEnumerable<W.RecycleBinItem>> items)
            : base(context, () => items().Select(i => new RecycleBinItem(context, i)))
        {
        }

        /// <summary>Puts a deleted object into the site collection's recycle bin.</summary>
        internal static void Recycle(ClientContext ctx, string parentUrl, RecycleBinItemType itemType)
        {
            ctx.SiteData.RecycleBin.Add(new W.RecycleBinItem { DirName = parentUrl.TrimStart('/'), ItemType = itemType.ToString(), DeletedDate = DateTime.UtcNow });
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
