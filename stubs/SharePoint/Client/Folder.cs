// Stand-in for CSOM's folders and files (see ClientContext.cs). In the world a folder is a web's root,
// a list's root folder or a list item with FSObjType 1, a file a list item with FSObjType 0 in a
// document library; a folder's children are the items whose parent path is the folder's URL.
using System;
using System.Collections.Generic;
using System.Linq;
using SharePointWorld;
using W = SharePointWorld;

namespace Microsoft.SharePoint.Client
{
    /// <summary>A folder of the world: the web it is in, and the list it is in, when it is in one.</summary>
    internal class FolderData
    {
        internal W.Web Web;
        internal SPList List;
        internal string Url;

        internal static FolderData Find(SiteCollection site, string url)
        {
            url = url.TrimEnd('/');
            W.Web web = site.WebAt(url);
            if (web == null) return null;
            if (SiteCollection.SameUrl(web.ServerRelativeUrl, url)) return new FolderData { Web = web, Url = url };
            SPList list = web.Lists.FirstOrDefault(l => SiteCollection.SameUrl(l.RootFolder, url) || url.StartsWith(l.RootFolder + "/", StringComparison.OrdinalIgnoreCase));
            if (list == null) return null;
            if (SiteCollection.SameUrl(list.RootFolder, url)) return new FolderData { Web = web, List = list, Url = list.RootFolder };
            W.ListItem item = list.FolderAt(url);
            return item == null ? null : new FolderData { Web = web, List = list, Url = item.ServerRelativeUrl };
        }
    }

    public class Folder : ClientObject
    {
        internal Folder(ClientRuntimeContext context, Func<FolderData> resolver) : base(context, resolver)
        {
        }

        internal FolderData Data
        {
            get { return (FolderData)Resolve(); }
        }

        internal override string NotFoundMessage
        {
            get { return "File Not Found."; }
        }

        public string Name
        {
            get { return SiteCollection.SameUrl(Data.Url, Data.Web.ServerRelativeUrl) ? "" : Data.Url.Substring(Data.Url.LastIndexOf('/') + 1); }
        }

        public string ServerRelativeUrl
        {
            get { return Data.Url; }
        }

        public int ItemCount
        {
            get { return Data.List == null ? 0 : Data.List.ChildrenOf(Data.Url).Count(); }
        }

        public Folder ParentFolder
        {
            get
            {
                FolderData d = Data;
                string parent = SiteCollection.ParentUrl(d.Url);
                return new Folder(Context, () => FolderData.Find(Ctx.SiteData, parent) ?? new FolderData { Web = d.Web, Url = parent });
            }
        }

        public FolderCollection Folders
        {
            get
            {
                FolderData d = Data;
                // A folder outside any list yields only list root folders whose parent is this
                // folder. CSOM's web root folder also yields folders that are not list roots, such
                // as _catalogs.
                return new FolderCollection(Context, () => d.List == null
                    ? d.Web.Lists.Where(l => SiteCollection.SameUrl(SiteCollection.ParentUrl(l.RootFolder), d.Url)).Select(l => new FolderData { Web = d.Web, List = l, Url = l.RootFolder })
                    : d.List.ChildrenOf(d.Url).Where(i => i.FSObjType == 1).Select(i => new FolderData { Web = d.Web, List = d.List, Url = i.ServerRelativeUrl }));
            }
        }

        public FileCollection Files
        {
            get
            {
                FolderData d = Data;
                return new FileCollection(Context, () => d.List == null || d.List.BaseType != 1 ? Enumerable.Empty<W.ListItem>() : d.List.ChildrenOf(d.Url).Where(i => i.FSObjType == 0));
            }
        }
    }

    public class FolderCollection : ClientObjectCollection<Folder>
    {
        internal FolderCollection(ClientRuntimeContext context, Func<IEnumerable<FolderData>> folders)
            : base(context, () => folders().Select(f => new Folder(context, () => f)))
        {
        }
    }

    public class File : ClientObject<W.ListItem>
    {
        internal File(ClientRuntimeContext context, Func<W.ListItem> resolver) : base(context, resolver)
        {
        }

        internal override string NotFoundMessage
        {
            get { return "File Not Found."; }
        }

        internal static User UserOf(ClientRuntimeContext context, string login)
        {
            return new User(context, () => ((ClientContext)context).SiteData.FindUser(login));
        }

        public string Name { get { return Data.Name; } }
        public string ServerRelativeUrl { get { return Data.ServerRelativeUrl; } }
        public string Title { get { return Data.Title; } }
        public long Length { get { return Data.Size; } }
        public DateTime TimeCreated { get { return Data.Created; } }
        public DateTime TimeLastModified { get { return Data.Modified; } }
        /// <summary>
        /// Fixed at true in this stub, unlike CSOM, where Exists reports whether the file is
        /// actually there.
        /// </summary>
        public bool Exists { get { return true; } }
        public string CheckInComment { get { return Data.CheckInComment ?? ""; } }
        public string UIVersionLabel { get { return Data.VersionLabel; } }
        public int MajorVersion { get { return int.Parse(Data.VersionLabel.Split('.')[0]); } }
        public int MinorVersion { get { return int.Parse(Data.VersionLabel.Split('.')[1]); } }
        public int UIVersion { get { return MajorVersion * 512 + MinorVersion; } }
        public string ETag { get { return "\"{" + Data.UniqueId.ToString().ToUpper() + "}," + (Data.Versions.Count + 1) + "\""; } }
        public string ContentTag { get { return "{" + Data.UniqueId.ToString().ToUpper() + "}," + (Data.Versions.Count + 1) + "," + (Data.Versions.Count + 1); } }
        public User Author { get { return UserOf(Context, Data.AuthorLogin); } }
        public User ModifiedBy { get { return UserOf(Context, Data.EditorLogin); } }

        public FileVersionCollection Versions
        {
            get { return new FileVersionCollection(Context, () => Data.Versions.Select(v => new FileVersion(Context, v))); }
        }
    }

    public class FileCollection : ClientObjectCollection<File>
    {
        internal FileCollection(ClientRuntimeContext context, Func<IEnumerable<W.ListItem>> files)
            : base(context, () => files().Select(f => new File(context, () => f)))
        {
        }
    }

    public class FileVersion : ClientObject<W.FileVersion>
    {
        internal FileVersion(ClientRuntimeContext context, W.FileVersion version) : base(context, () => version)
        {
        }
    }

    public class FileVersionCollection : ClientObjectCollection<FileVersion>
    {
        internal FileVersionCollection(ClientRuntimeContext context, Func<IEnumerable<FileVersion>> items) : base(context, items)
        {
        }
    }
}
