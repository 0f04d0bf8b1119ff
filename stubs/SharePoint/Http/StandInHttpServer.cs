// Stand-in for the HTTP front end of SharePoint web servers, for the calls SPMP makes over plain HTTP
// (getSharePointVersion, doWebRequestCall): an HttpListener on 127.0.0.1 answering for the world's sites
// whose URLs point at it. Every answer for a site carries the MicrosoftSharePointTeamServices header (the
// BuildVersion of its farm or tenant); anonymous requests get 401 with a Basic challenge; `<web>/_api/web`
// answers the web's JSON.
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace SharePointWorld
{
    public static class StandInHttpServer
    {
        private static HttpListener listener;

        /// <summary>Starts listening on 127.0.0.1:port and returns the base URL (http://127.0.0.1:port).</summary>
        public static string Start(int port)
        {
            string baseUrl = "http://127.0.0.1:" + port;
            listener = new HttpListener();
            listener.Prefixes.Add(baseUrl + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start(listener);
            return baseUrl;
        }

        public static void Stop()
        {
            listener.Close();
            listener = null;
        }

        private static void Serve(object state)
        {
            HttpListener l = (HttpListener)state;
            while (true)
            {
                HttpListenerContext c;
                try
                {
                    c = l.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Answer(c);
                }
                catch (Exception)
                {
                    c.Response.StatusCode = 500;
                }
                finally
                {
                    c.Response.Close();
                }
            }
        }

        private static void Answer(HttpListenerContext c)
        {
            World world = World.Current;
            SiteCollection site = world.FindSite(c.Request.Url.GetLeftPart(UriPartial.Path));
            if (site == null)
            {
                c.Response.StatusCode = 404;
                return;
            }
            c.Response.AddHeader("MicrosoftSharePointTeamServices", world.TenantOf(site)?.BuildVersion ?? world.FarmOf(site).BuildVersion);
            if (!Authenticated(world, c.Request.Headers["Authorization"]))
            {
                c.Response.StatusCode = 401;
                c.Response.AddHeader("WWW-Authenticate", "Basic realm=\"SharePoint\"");
                return;
            }
            // Only <web>/_api/web is served, and any other path on a known site gives 404, where
            // SharePoint would answer with the page or endpoint that was asked for.
            string path = c.Request.Url.AbsolutePath.TrimEnd('/');
            Web web = path.EndsWith("/_api/web", StringComparison.OrdinalIgnoreCase)
                ? site.AllWebs().FirstOrDefault(w => string.Equals(w.ServerRelativeUrl.TrimEnd('/'), path.Substring(0, path.Length - 9), StringComparison.OrdinalIgnoreCase))
                : null;
            if (web == null)
            {
                c.Response.StatusCode = 404;
                return;
            }
            // Only Title, Id and Url are returned, while SharePoint's /_api/web carries many more
            // of the web's properties.
            var data = new { Title = web.Title, Id = web.Id, Url = c.Request.Url.GetLeftPart(UriPartial.Authority) + web.ServerRelativeUrl.TrimEnd('/') };
            bool verbose = (c.Request.Headers["Accept"] ?? "").Contains("odata=verbose");
            byte[] body = Encoding.UTF8.GetBytes(verbose ? JsonSerializer.Serialize(new { d = data }) : JsonSerializer.Serialize(data));
            c.Response.ContentType = verbose ? "application/json;odata=verbose;charset=utf-8" : "application/json;charset=utf-8";
            c.Response.OutputStream.Write(body, 0, body.Length);
        }

        private static bool Authenticated(World world, string authorization)
        {
            if (authorization == null || !authorization.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase)) return false;
            string pair = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6).Trim()));
            int colon = pair.IndexOf(':');
            return colon >= 0 && world.Authenticates(pair.Substring(0, colon), pair.Substring(colon + 1));
        }
    }
}
