// Stand-in for the game store's feed of promoted games, not the real one: storefeed?ch=C answers an RSS feed
// of the games that data/storefeed.txt promotes on store channel C (103, or 109 for the British store).
using System.Linq;
using System.Xml.Linq;

namespace ComradeServer
{
    public static class StoreFeedService
    {
        public static void Register(StandInServer server)
        {
            server.Map("storefeed", ctx =>
            {
                XElement channel = new XElement("channel", new XElement("title", "Promoted games"),
                    server.ReadTable("storefeed.txt").Where(r => r[0] == ctx.Request.QueryString["ch"]).Select(r =>
                        new XElement("item",
                            new XElement("title", r[1]),
                            new XElement("description", r[2] + " " + r[3]),
                            new XElement("link", r[4]))));
                StandInServer.Reply(ctx, 200, "text/xml; charset=utf-8", new XElement("rss", new XAttribute("version", "2.0"), channel).ToString());
            });
        }
    }
}
