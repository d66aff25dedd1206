// Stand-in for the application update service and the games' patch list, not the real ones: answers the
// newest version of a distribution (data/updates.txt, files in data/patches) or the newest patch of a game
// (data/gamepatches.txt, files in data/gamepatches).
using System.IO;
using System.Net;

namespace ComradeServer
{
    public static class UpdateService
    {
        public static void Register(StandInServer server)
        {
            server.Map("update", ctx => Answer(server, ctx, "distid", "updates.txt", "patches"));
            server.Map("patch", ctx => Answer(server, ctx, "service", "gamepatches.txt", "gamepatches"));
        }

        /// <summary>
        /// update?distid=N answers "version TAB name TAB patch url TAB mandatory" of the newest version of
        /// distribution N, patch?service=NAME "version TAB file id TAB download url TAB mandatory" of the newest
        /// patch of game NAME (nothing when there is none); ROUTE/FOLDER/FILE sends the patch file.
        /// </summary>
        private static void Answer(StandInServer server, HttpListenerContext ctx, string key, string table, string folder)
        {
            string[] segments = ctx.Request.Url.AbsolutePath.Trim('/').Split('/');
            if (segments.Length == 3 && segments[1] == folder)
            {
                string file = Path.Combine(server.DataDir, folder, Path.GetFileName(segments[2]));
                if (File.Exists(file))
                    StandInServer.Reply(ctx, 200, "application/octet-stream", File.ReadAllBytes(file));
                else
                    StandInServer.Reply(ctx, 404, "text/plain", "no such patch");
                return;
            }

            string[] newest = null;
            foreach (string[] row in server.ReadTable(table))
            {
                if (row[0] == ctx.Request.QueryString[key] && (newest == null || int.Parse(row[1]) > int.Parse(newest[1])))
                    newest = row;
            }
            string body = newest == null ? string.Empty
                : string.Join("\t", newest[1], newest[2], server.BaseUrl + segments[0] + "/" + folder + "/" + newest[3], newest[4]);
            StandInServer.Reply(ctx, 200, "text/plain", body);
        }
    }
}
