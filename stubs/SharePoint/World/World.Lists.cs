// Stand-in for SharePoint's servers: the lists-and-content part of the world (list settings, files,
// folders placed by URL, content types, the recycle bin).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace SharePointWorld
{
    public partial class SiteCollection
    {
        public List<ContentTypeInfo> ContentTypes { get; set; } = new List<ContentTypeInfo>();

        public IEnumerable<SPList> AllLists()
        {
            return AllWebs().SelectMany(w => w.Lists);
        }

        public Web WebOf(SPList list)
        {
            return AllWebs().FirstOrDefault(w => w.Lists.Contains(list));
        }

        public SPList ListOf(ListItem item)
        {
            return AllLists().FirstOrDefault(l => l.Items.Contains(item));
        }

        /// <summary>The deepest web at or above the server-relative URL.</summary>
        public Web WebAt(string url)
        {
            return AllWebs().Where(w => SameUrl(w.ServerRelativeUrl, url) || url.StartsWith(w.ServerRelativeUrl.TrimEnd('/') + "/", StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(w => w.ServerRelativeUrl.Length).FirstOrDefault();
        }

        /// <summary>The recycle-bin items deleted in the web (not in a web below it).</summary>
        public IEnumerable<RecycleBinItem> RecycleBinOf(Web web)
        {
            return RecycleBin.Where(r => WebAt("/" + r.DirName.TrimStart('/')) == web);
        }

        public static bool SameUrl(string a, string b)
        {
            return string.Equals((a ?? "").TrimEnd('/'), (b ?? "").TrimEnd('/'), StringComparison.OrdinalIgnoreCase);
        }

        public static string ParentUrl(string url)
        {
            string u = (url ?? "").TrimEnd('/');
            return u.Substring(0, Math.Max(u.LastIndexOf('/'), 0));
        }
    }

    public class ContentTypeInfo
    {
        public string Name { get; set; }
        public string Group { get; set; }
    }

    public partial class SPList
    {
        public string ImageUrl { get; set; }
        public string DocumentTemplateUrl { get; set; }
        public List<string> Fields { get; set; } = new List<string>();
        public bool EnableMinorVersions { get; set; }
        public int MajorWithMinorVersionsLimit { get; set; }
        public bool EnableAttachments { get; set; }
        public bool EnableFolderCreation { get; set; }
        public bool EnableModeration { get; set; }
        public bool IrmEnabled { get; set; }
        public bool IrmExpire { get; set; }
        public bool IrmReject { get; set; }
        public bool IsApplicationList { get; set; }
        public bool IsCatalog { get; set; }
        public bool IsPrivate { get; set; }
        public bool IsSiteAssetsLibrary { get; set; }

        /// <summary>The folder item at the URL.</summary>
        public ListItem FolderAt(string url)
        {
            return Items.FirstOrDefault(i => i.FSObjType == 1 && SiteCollection.SameUrl(i.ServerRelativeUrl, url));
        }

        /// <summary>The items directly in the folder at the given URL.</summary>
        public IEnumerable<ListItem> ChildrenOf(string folderUrl)
        {
            return Items.Where(i => SiteCollection.SameUrl(SiteCollection.ParentUrl(i.ServerRelativeUrl), folderUrl));
        }

        /// <summary>The items anywhere below the folder at the given URL.</summary>
        public IEnumerable<ListItem> DescendantsOf(string folderUrl)
        {
            string prefix = folderUrl.TrimEnd('/') + "/";
            return Items.Where(i => i.ServerRelativeUrl != null && i.ServerRelativeUrl.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
        }
    }

    public partial class ListItem
    {
        /// <summary>The current version's label; Versions holds the earlier ones.</summary>
        public string VersionLabel { get; set; } = "1.0";
        public string CheckInComment { get; set; }

        /// <summary>Field values beyond the standard ones, for items made from other world data (not stored).</summary>
        [JsonIgnore]
        public Dictionary<string, object> Extra { get; set; } = new Dictionary<string, object>();
    }
}
