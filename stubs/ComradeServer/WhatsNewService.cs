// Stand-in for the What's New news server, not the real one: serves the feed and the item pages kept in
// data/whatsnew (feed.xml lists the items).
using System.IO;

namespace ComradeServer
{
    public static class WhatsNewService
    {
        /// <summary>whatsnew/FILE sends data/whatsnew/FILE.</summary>
        public static void Register(StandInServer server)
        {
            server.Map("whatsnew", ctx =>
            {
                string file = Path.Combine(server.DataDir, "whatsnew", Path.GetFileName(ctx.Request.Url.AbsolutePath));
                if (File.Exists(file))
                    StandInServer.Reply(ctx, 200, file.EndsWith(".xaml") ? "application/xaml+xml" : "text/xml", File.ReadAllBytes(file));
                else
                    StandInServer.Reply(ctx, 404, "text/plain", "no such page");
            });
        }
    }
}
