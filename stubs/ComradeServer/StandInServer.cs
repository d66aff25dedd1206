// Stand-in for the gaming network's servers, not the real ones: one HTTP listener on this machine whose
// services (registered in Start) compute every answer from the plain files of the data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace ComradeServer
{
    /// <summary>
    /// Routes each request by the first segment of its URL path. A background thread takes contexts
    /// from an HttpListener on the loopback base URL and hands each one to a pool thread. That
    /// thread runs the handler mapped to the segment, ignoring case; with no handler it replies
    /// 404, and when the handler throws it replies 500 with the exception's message. A later Map
    /// replaces a route while the server runs.
    /// </summary>
    public class StandInServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, Action<HttpListenerContext>> routes =
            new Dictionary<string, Action<HttpListenerContext>>(StringComparer.OrdinalIgnoreCase);
        private Thread thread;

        public StandInServer(string dataDir, int httpPort)
        {
            DataDir = dataDir;
            HttpPort = httpPort;
        }

        public string DataDir { get; private set; }

        public int HttpPort { get; private set; }

        public string BaseUrl
        {
            get { return "http://127.0.0.1:" + HttpPort + "/"; }
        }

        /// <summary>Answers every request whose first path segment is <paramref name="name"/>.</summary>
        public void Map(string name, Action<HttpListenerContext> handler)
        {
            routes[name] = handler;
        }

        public void Start()
        {
            FileService.Register(this);
            PresenceService.Register(this);
            UpdateService.Register(this);
            MetricsService.Register(this);
            WhatsNewService.Register(this);
            LinkService.Register(this);
            RedirectService.Register(this);
            ProductService.Register(this);
            MasterService.Register(this);
            StoreFeedService.Register(this);
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true, Name = "StandInServer" };
            thread.Start();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Dispatch(ctx));
            }
        }

        private void Dispatch(HttpListenerContext ctx)
        {
            try
            {
                string[] segments = ctx.Request.Url.AbsolutePath.Trim('/').Split('/');
                Action<HttpListenerContext> handler;
                if (routes.TryGetValue(segments[0], out handler))
                    handler(ctx);
                else
                    Reply(ctx, 404, "text/plain", "not found");
            }
            catch (Exception ex)
            {
                try { Reply(ctx, 500, "text/plain", ex.Message); } catch (Exception) { }
            }
        }

        public static void Reply(HttpListenerContext ctx, int status, string contentType, string body)
        {
            Reply(ctx, status, contentType, Encoding.UTF8.GetBytes(body));
        }

        public static void Reply(HttpListenerContext ctx, int status, string contentType, byte[] body)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = contentType;
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.OutputStream.Close();
        }

        /// <summary>The lines of a data file, less blank lines and lines that start with '#'.</summary>
        public IEnumerable<string[]> ReadTable(string fileName)
        {
            foreach (string line in File.ReadAllLines(Path.Combine(DataDir, fileName)))
            {
                if (line.Trim().Length == 0 || line.StartsWith("#"))
                    continue;
                yield return line.Split('\t');
            }
        }

        public void Dispose()
        {
            if (listener.IsListening)
                listener.Stop();
            listener.Close();
        }
    }
}
