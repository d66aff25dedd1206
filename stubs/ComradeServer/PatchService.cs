// Stand-in for the games' patch list, not the real one: answers the newest patch of a game from
// data/gamepatches.txt and serves the patch files from data/gamepatches.
using System.IO;
using System.Net;

namespace ComradeServer
{
    public static class PatchService
    {
        public static void Register(StandInServer server)
        {
            server.Map("patch", ctx => Answer(server, ctx));
        }

        /// <summary>
        /// patch?service=NAME answers "version TAB file id TAB download url TAB mandatory" of the newest
        /// patch of game NAME (nothing when there is none); patch/files/FILE sends the patch file.
        /// </summary>
        private static void Answer(StandInServer server, HttpListenerContext ctx)
        {
            string[] segments = ctx.Request.Url.AbsolutePath.Trim('/').Split('/');
            if (segments.Length == 3 && segments[1] == "files")
            {
                string file = Path.Combine(server.DataDir, "gamepatches", Path.GetFileName(segments[2]));
                if (File.Exists(file))
                    StandInServer.Reply(ctx, 200, "application/octet-stream", File.ReadAllBytes(file));
                else
                    StandInServer.Reply(ctx, 404, "text/plain", "no such patch");
                return;
            }

            string[] newest = null;
            foreach (string[] row in server.ReadTable("gamepatches.txt"))
            {
                if (row[0] == ctx.Request.QueryString["service"] && (newest == null || int.Parse(row[1]) > int.Parse(newest[1])))
                    newest = row;
            }
            string body = newest == null ? string.Empty
                : string.Join("\t", newest[1], newest[2], server.BaseUrl + "patch/files/" + newest[3], newest[4]);
            StandInServer.Reply(ctx, 200, "text/plain", body);
        }
    }
}
