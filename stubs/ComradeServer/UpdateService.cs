// Stand-in for the application update service, not the real one: answers the newest version of a
// distribution from data/updates.txt and serves its patch files from data/patches.
using System.IO;
using System.Net;

namespace ComradeServer
{
    public static class UpdateService
    {
        public static void Register(StandInServer server)
        {
            server.Map("update", ctx => Answer(server, ctx));
        }

        /// <summary>
        /// update?distid=N answers "version TAB name TAB patch url TAB mandatory" of the newest version
        /// of distribution N (nothing when there is none); update/patches/FILE sends the patch file.
        /// </summary>
        private static void Answer(StandInServer server, HttpListenerContext ctx)
        {
            string[] segments = ctx.Request.Url.AbsolutePath.Trim('/').Split('/');
            if (segments.Length == 3 && segments[1] == "patches")
            {
                string file = Path.Combine(server.DataDir, "patches", Path.GetFileName(segments[2]));
                if (File.Exists(file))
                    StandInServer.Reply(ctx, 200, "application/octet-stream", File.ReadAllBytes(file));
                else
                    StandInServer.Reply(ctx, 404, "text/plain", "no such patch");
                return;
            }

            string[] newest = null;
            foreach (string[] row in server.ReadTable("updates.txt"))
            {
                if (row[0] == ctx.Request.QueryString["distid"] && (newest == null || int.Parse(row[1]) > int.Parse(newest[1])))
                    newest = row;
            }
            string body = newest == null ? string.Empty
                : string.Join("\t", newest[1], newest[2], server.BaseUrl + "update/patches/" + newest[3], newest[4]);
            StandInServer.Reply(ctx, 200, "text/plain", body);
        }
    }
}
