// Stand-in for CSOM's Site and Web (see ClientContext.cs).
using System;
using SharePointWorld;
using W = SharePointWorld;

namespace Microsoft.SharePoint.Client
{
    public partial class Site : ClientObject<SiteCollection>
    {
        internal Site(ClientRuntimeContext context, Func<SiteCollection> resolver) : base(context, resolver)
        {
        }

        public Guid Id
        {
            get { return Data.Id; }
        }
    }

    public partial class Web : SecurableObject
    {
        internal Web(ClientRuntimeContext context, Func<W.Web> resolver) : base(context, resolver)
        {
        }

        public Guid Id
        {
            get { return Data.Id; }
        }

        public string Title
        {
            get { return Data.Title; }
            // The title is written to the world at once, whereas CSOM sends it only at
            // ExecuteQuery.
            set { Data.Title = value; }
        }
    }
}
