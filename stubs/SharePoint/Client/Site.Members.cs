// Stand-in for CSOM's Site (see Site.cs): root web, owner, storage, compatibility level (absent on
// a SharePoint 2010 server: level 14), audit settings, the change log.
using System;
using System.Linq;
using System.Linq.Expressions;
using SharePointWorld;

namespace Microsoft.SharePoint.Client
{
    public partial class Site
    {
        internal override void CheckRetrieval(Expression member)
        {
            Expression body = member is UnaryExpression u ? u.Operand : member;
            if (body is MemberExpression m && m.Member.Name == "CompatibilityLevel")
                Ctx.Enqueue(() =>
                {
                    if (Data.CompatibilityLevel == 14) throw new ServerException("Field or property \"CompatibilityLevel\" does not exist.");
                });
        }

        public int CompatibilityLevel
        {
            get { return Data.CompatibilityLevel; }
        }

        public string ServerRelativeUrl
        {
            get { return Data.RootWeb.ServerRelativeUrl; }
        }

        public Web RootWeb
        {
            get { return new Web(Context, () => Data.RootWeb); }
        }

        public User Owner
        {
            get { return new User(Context, () => Data.FindUser(Data.OwnerLogin)); }
        }

        public bool ReadOnly
        {
            get { return Data.ReadOnly; }
        }

        public UsageInfo Usage
        {
            get { return new UsageInfo { Storage = Data.Storage }; }
        }

        public Audit Audit
        {
            get { return new Audit(this); }
        }

        public bool TrimAuditLog
        {
            get { return Data.TrimAuditLog; }
            set
            {
                // The value goes into the world at once and marks the context changed, whereas in
                // CSOM a property that is set reaches the server only when ExecuteQuery runs.
                Data.TrimAuditLog = value;
                Ctx.Changed = true;
            }
        }

        public int AuditLogTrimmingRetention
        {
            get { return Data.AuditLogTrimmingRetention; }
            set
            {
                Data.AuditLogTrimmingRetention = value;
                Ctx.Changed = true;
            }
        }

        public Web OpenWebById(Guid gWebId)
        {
            return new Web(Context, () => Data.AllWebs().FirstOrDefault(w => w.Id == gWebId));
        }

        public ChangeToken CurrentChangeToken
        {
            get { return ChangeToken.For(Data, Data.Changes.LastOrDefault()); }
        }

        /// <summary>The site collection's change-log entries that the query's object and change types select, after the start token and up to the end token.</summary>
        public ChangeCollection GetChanges(ChangeQuery query)
        {
            return new ChangeCollection(Ctx, () =>
            {
                SiteCollection site = Data;
                long start = query.ChangeTokenStart == null ? 0 : query.ChangeTokenStart.Number;
                long end = query.ChangeTokenEnd == null ? long.MaxValue : query.ChangeTokenEnd.Number;
                return site.Changes.Where(c => c.Number > start && c.Number <= end && query.Selects(c))
                    .Select(c => Change.Of(Context, site, c));
            });
        }
    }

    public class UsageInfo
    {
        public long Storage { get; internal set; }
    }

    [Flags]
    public enum AuditMaskType
    {
        None = 0,
        CheckOut = 1,
        CheckIn = 2,
        View = 4,
        ObjectDelete = 8,
        Update = 16,
        ProfileChange = 32,
        ChildDelete = 64,
        SchemaChange = 128,
        SecurityChange = 256,
        Undelete = 512,
        Workflow = 1024,
        Copy = 2048,
        Move = 4096,
        Search = 8192,
        All = -1,
    }

    public class Audit : ClientObject<SiteCollection>
    {
        internal Audit(Site site) : base(site.Context, () => site.Data)
        {
        }

        public AuditMaskType AuditFlags
        {
            get { return (AuditMaskType)Data.AuditFlags; }
            // The flags are written to the world at once, with no Update or ExecuteQuery needed,
            // whereas in CSOM new audit flags take effect only after Update is queued and the
            // query is executed.
            set { Data.AuditFlags = (int)value; }
        }

        public void Update()
        {
            Ctx.Enqueue(() =>
            {
                Ctx.Changed = true;
                Ctx.World.LogChange(Data, "Site", "Update");
            });
        }
    }
}
