// Stand-in for the SharePoint client object model (CSOM): the request machinery. A ClientContext
// resolves its site collection and web from the URL in the stand-in's world, checks the credentials
// against the world's accounts, and runs the queued loads and changes at ExecuteQuery.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using SharePointWorld;
using W = SharePointWorld;

namespace Microsoft.SharePoint.Client
{
    public class ClientRuntimeContext : IDisposable
    {
        private readonly List<Action> pending = new List<Action>();
        private bool disposed;
        internal bool Changed;

        public string Url { get; protected set; }
        public ICredentials Credentials { get; set; }

        internal World World
        {
            get { return World.Current; }
        }

        /// <summary>The login name that the credentials authenticate, or the farm account when there are none.</summary>
        internal string LoginName
        {
            get
            {
                if (Credentials == null) return World.FarmAccount;
                if (Credentials is SharePointOnlineCredentials online) return online.UserName;
                NetworkCredential n = Credentials as NetworkCredential;
                return string.IsNullOrEmpty(n.Domain) ? n.UserName : n.Domain + "\\" + n.UserName;
            }
        }

        internal virtual void Authenticate()
        {
            if (Credentials == null) return;
            string password = Credentials is SharePointOnlineCredentials online ? online.Password : ((NetworkCredential)Credentials).Password;
            if (!World.Authenticates(LoginName, password))
                throw new WebException("The remote server returned an error: (401) Unauthorized.");
        }

        internal void Enqueue(Action action)
        {
            pending.Add(action);
        }

        /// <summary>
        /// Load only checks the retrievals and queues a resolve. Properties here read the world
        /// live whenever they are used, even without Load or ExecuteQuery, whereas CSOM throws
        /// PropertyOrFieldNotInitializedException for a property that was not loaded.
        /// </summary>
        public void Load<T>(T clientObject, params Expression<Func<T, object>>[] retrievals) where T : ClientObject
        {
            foreach (var r in retrievals) clientObject.CheckRetrieval(r.Body);
            Enqueue(() => clientObject.Resolve());
        }

        /// <summary>
        /// Returns the very sequence it was given, whereas CSOM returns a separate sequence that
        /// ExecuteQuery fills.
        /// </summary>
        public IEnumerable<T> LoadQuery<T>(IEnumerable<T> clientObjects) where T : ClientObject
        {
            Enqueue(() => clientObjects.ToList());
            return clientObjects;
        }

        public virtual void ExecuteQuery()
        {
            if (disposed) throw new ObjectDisposedException(GetType().Name);
            var actions = pending.ToList();
            pending.Clear();
            try { Authenticate(); } catch { World.Discard(); throw; }
            try
            {
                foreach (Action action in actions) action();
            }
            finally
            {
                if (Changed)
                {
                    Changed = false;
                    World.Save();
                }
            }
        }

        public void Dispose()
        {
            disposed = true;
        }
    }

    public class ClientContext : ClientRuntimeContext
    {
        private Web web;
        private Site site;

        public ClientContext(string webFullUrl)
        {
            Url = webFullUrl;
        }

        internal SiteCollection SiteData
        {
            get
            {
                SiteCollection s = World.FindSite(Url);
                if (s == null) throw new WebException("The remote server returned an error: (404) Not Found.");
                return s;
            }
        }

        internal W.Web WebData
        {
            get
            {
                return SiteData.WebAt(new Uri(Url).AbsolutePath);
            }
        }

        internal override void Authenticate()
        {
            SiteCollection s = SiteData;
            base.Authenticate();
            if (s.LockState == "NoAccess") throw new WebException("The remote server returned an error: (403) Forbidden.");
        }

        public Web Web
        {
            get { return web ?? (web = new Web(this, () => WebData)); }
        }

        public Site Site
        {
            get { return site ?? (site = new Site(this, () => SiteData)); }
        }
    }

    /// <summary>A client object: a view over one object of the world, found again by its resolver when first used.</summary>
    public class ClientObject
    {
        private readonly Func<object> resolver;
        private object data;

        internal ClientObject(ClientRuntimeContext context, Func<object> resolver)
        {
            Context = context;
            this.resolver = resolver;
        }

        public ClientRuntimeContext Context { get; private set; }

        internal ClientContext Ctx
        {
            get { return (ClientContext)Context; }
        }

        internal object Resolve()
        {
            if (data == null)
            {
                data = resolver();
                if (data == null) throw new ServerException(NotFoundMessage);
            }
            return data;
        }

        internal virtual string NotFoundMessage
        {
            get { return "Item does not exist. It may have been deleted by another user."; }
        }

        /// <summary>Called for each member that a Load asks for; a stand-in type refuses one the server lacks.</summary>
        internal virtual void CheckRetrieval(Expression member)
        {
        }
    }

    public class ClientObject<TData> : ClientObject where TData : class
    {
        internal ClientObject(ClientRuntimeContext context, Func<TData> resolver) : base(context, resolver)
        {
        }

        internal TData Data
        {
            get { return (TData)Resolve(); }
        }
    }

    /// <summary>A collection of client objects, enumerated live over the world.</summary>
    public class ClientObjectCollection<T> : ClientObject, IEnumerable<T> where T : ClientObject
    {
        private readonly Func<IEnumerable<T>> items;

        internal ClientObjectCollection(ClientRuntimeContext context, Func<IEnumerable<T>> items) : base(context, () => new object())
        {
            this.items = items;
        }

        /// <summary>
        /// Counted live from the world at each read, whereas CSOM's Count gives the elements loaded
        /// by the last ExecuteQuery.
        /// </summary>
        public int Count
        {
            get { return items().Count(); }
        }

        public T this[int index]
        {
            get { return items().ElementAt(index); }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items().ToList().GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public static class ClientObjectQueryableExtension
    {
        /// <summary>
        /// The retrievals are ignored and the sequence comes back unchanged, whereas in CSOM they
        /// name the properties loaded for each element.
        /// </summary>
        public static IEnumerable<T> Include<T>(this IEnumerable<T> clientObjects, params Expression<Func<T, object>>[] retrievals) where T : ClientObject
        {
            return clientObjects;
        }

        public static IEnumerable<T> IncludeWithDefaultProperties<T>(this IEnumerable<T> clientObjects, params Expression<Func<T, object>>[] retrievals) where T : ClientObject
        {
            return clientObjects;
        }
    }

    public class ClientResult<T>
    {
        private readonly Func<T> value;

        internal ClientResult(Func<T> value)
        {
            this.value = value;
        }

        /// <summary>
        /// Computed anew on each read, before or after ExecuteQuery, whereas CSOM sets Value once,
        /// when ExecuteQuery runs.
        /// </summary>
        public T Value
        {
            get { return value(); }
        }
    }

    public class ServerException : Exception
    {
        public ServerException(string message) : base(message)
        {
        }
    }

    public class SharePointOnlineCredentials : ICredentials
    {
        public SharePointOnlineCredentials(string username, System.Security.SecureString password)
        {
            UserName = username;
            Password = new NetworkCredential("", password).Password;
        }

        public string UserName { get; private set; }

        internal string Password { get; private set; }

        public NetworkCredential GetCredential(Uri uri, string authType)
        {
            return new NetworkCredential(UserName, Password);
        }
    }
}
