// Stand-in for SharePoint's servers: web settings read through CSOM's Web.
namespace SharePointWorld
{
    public partial class Web
    {
        public bool EnableMinimalDownload { get; set; }
    }
}
