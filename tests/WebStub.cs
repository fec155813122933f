/*
 * Serves canned HTTP answers on a loopback port. Each request is recorded, mapped to a host/path
 * key, and answered from an in-memory override or a file under a data folder, with an optional
 * status override per key. A background thread accepts requests until Dispose stops the listener.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace Launcher.Tests
{
    /// <summary>
    /// The web servers for a test, as stubs/web/server.py serves them: files under a data folder by
    /// host and path, appdetails and GetAppReviews by app id. Answers can be overridden per path.
    /// </summary>
    internal sealed class WebStub : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        internal readonly string Base;
        internal readonly ConcurrentDictionary<string, int> Status = new ConcurrentDictionary<string, int>();
        internal readonly ConcurrentDictionary<string, string> Files = new ConcurrentDictionary<string, string>();
        internal readonly ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();
        readonly string root;

        internal WebStub(string dataFolder = null)
        {
            root = dataFolder ?? Path.Combine(LauncherRun.RepoRoot, "stubs", "web", "data");
            // Binding a TcpListener to port 0 lets the system pick a free port, which is released
            // and then claimed by the HttpListener.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            Base = $"http://127.0.0.1:{port}/";
            listener.Prefixes.Add(Base);
            listener.Start();
            new System.Threading.Thread(Loop) { IsBackground = true }.Start();
        }

        void Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception) { return; }
                try { Answer(ctx); }
                catch (Exception) { ctx.Response.Abort(); }
            }
        }

        void Answer(HttpListenerContext ctx)
        {
            {
                var path = ctx.Request.Url.AbsolutePath.TrimStart('/');
                var query = Uri.UnescapeDataString(ctx.Request.Url.Query);
                // Requests are recorded before mapping, as the path plus the unescaped query.
                Requests.Enqueue(path + query);
                var host = path.Split('/')[0];
                // API paths are mapped to per-app files: h/api/appdetails?appids=42 becomes
                // h/appdetails/42.json, and a GetAppReviews query with "appid":42 becomes
                // h/reviews/42.json. Files and Status are keyed by the mapped path.
                if (path.EndsWith("api/appdetails")) path = host + "/appdetails/" + Regex.Match(query, @"appids=(\d+)").Groups[1].Value + ".json";
                else if (path.Contains("GetAppReviews")) path = host + "/reviews/" + Regex.Match(query, @"""appid"":(\d+)").Groups[1].Value + ".json";
                var file = Path.Combine(root, path);
                Files.TryGetValue(path, out var text);
                // A Status entry wins; otherwise the status is 200 when an in-memory or on-disk
                // body exists and 404 if not, and a body is sent only with 200.
                if (!Status.TryGetValue(path, out int status)) status = text != null || File.Exists(file) ? 200 : 404;
                ctx.Response.StatusCode = status;
                if (status == 200)
                {
                    var body = text != null ? System.Text.Encoding.UTF8.GetBytes(text) : File.ReadAllBytes(file);
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                }
                ctx.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Stop();
            listener.Close();
        }
    }
}
