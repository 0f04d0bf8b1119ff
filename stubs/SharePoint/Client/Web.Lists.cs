// Stand-in for CSOM's Web (see Site.cs): its lists, the user information list, folders and recycle bin.
using System;
using System.Linq;
using SharePointWorld;
using W = SharePointWorld;

namespace Microsoft.SharePoint.Client
{
    public partial class Web
    {
        public ListCollection Lists
        {
            get { return new ListCollection(this); }
        }

        /// <summary>The root web's hidden User Information List, made from the site collection's users.</summary>
        public List SiteUserInfoList
        {
            // The list is rebuilt from the site's users each time it is resolved, where SharePoint
            // keeps it as a stored list; because its ids are MD5 hashes of names, they stay the
            // same across rebuilds.
            get { return new List(Context, () => UserInfoList()); }
        }

        private SPList UserInfoList()
        {
            SiteCollection site = Ctx.SiteData;
            string root = site.RootWeb.ServerRelativeUrl.TrimEnd('/') + "/_catalogs/users";
            var list = new SPList
            {
                Id = NameGuid(site.Id + root),
                Title = "User Information List",
                Hidden = true,
                RootFolder = root,
                Created = site.RootWeb.Created,
            };
            BasePermissions mask = new List(Context, list).PermissionsOf(Ctx.LoginName);
            foreach (SiteUser u in site.Users)
            {
                var item = new W.ListItem
                {
                    Id = u.Id,
                    UniqueId = NameGuid(site.Id + root + "/" + u.Id),
                    Title = u.Title,
                    ServerRelativeUrl = root + "/" + u.Id + "_.000",
                    Created = u.Created,
                    Modified = u.Created,
                    AuthorLogin = site.OwnerLogin,
                    EditorLogin = site.OwnerLogin,
                    ContentType = "Person",
                };
                item.Extra["Name"] = u.LoginName;
                item.Extra["EMail"] = u.Email;
                item.Extra["IsSiteAdmin"] = u.IsSiteAdmin;
                item.Extra["IsActive"] = true;
                item.Extra["Deleted"] = false;
                item.Extra["GUID"] = item.UniqueId;
                item.Extra["PermMask"] = "0x" + (((ulong)mask.High << 32) | mask.Low).ToString("x16");
                item.Extra["EncodedAbsUrl"] = new Uri(new Uri(site.Url), item.ServerRelativeUrl).AbsoluteUri;
                list.Items.Add(item);
            }
            return list;
        }

        private static Guid NameGuid(string name)
        {
            return new Guid(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(name)));
        }

        /// <summary>The root folders of the web's lists.</summary>
        public FolderCollection Folders
        {
            // This gives only the root folders of lists, whereas a real web's Folders also holds
            // top-level folders that are not the root of any list.
            get { return new FolderCollection(Context, () => Data.Lists.Select(l => new FolderData { Web = Data, List = l, Url = l.RootFolder })); }
        }

        /// <summary>The site collection's recycle bin items that were deleted in this web (not in a subweb).</summary>
        public RecycleBinItemCollection RecycleBin
        {
            get
            {
                return new RecycleBinItemCollection(Context, () => Ctx.SiteData.RecycleBinOf(Data));
            }
        }
    }
}
