// Stand-in for the usage-metrics server, not the real one: records each hit (its query) as a line
// of data/metrics.txt.
using System.IO;

namespace ComradeServer
{
    public static class MetricsService
    {
        private static readonly object sync = new object();

        public static void Register(StandInServer server)
        {
            server.Map("metrics", ctx =>
            {
                lock (sync)
                    File.AppendAllText(Path.Combine(server.DataDir, "metrics.txt"), ctx.Request.Url.Query + "\n");
                StandInServer.Reply(ctx, 200, "text/plain", string.Empty);
            });
        }
    }
}
