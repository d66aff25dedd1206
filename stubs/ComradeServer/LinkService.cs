// Stand-in for the service that links a player's account with his accounts of the games' makers, not
// the real one: the makers' accounts are in data/gameaccounts.txt; the links made are kept while it runs.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ComradeServer
{
    public static class LinkService
    {
        private static readonly HashSet<string> links = new HashSet<string>();

        /// <summary>
        /// links/status?profile=P&amp;partner=N answers Linked or NotLinked;
        /// links/link?profile=P&amp;partner=N&amp;gameid=G&amp;password=W links P with the maker's account G when
        /// it is the only one of that name and W is its password (Linked), else answers NotLinked, or
        /// GameID_Multiple_Results when several accounts have the name.
        /// </summary>
        public static void Register(StandInServer server)
        {
            server.Map("links", ctx =>
            {
                var q = ctx.Request.QueryString;
                string link = q["profile"] + "/" + q["partner"];
                string answer;
                if (ctx.Request.Url.AbsolutePath.EndsWith("/link"))
                {
                    string[][] named = server.ReadTable("gameaccounts.txt")
                        .Where(row => row[0] == q["partner"] && string.Equals(row[1], q["gameid"], StringComparison.OrdinalIgnoreCase)).ToArray();
                    if (named.Length > 1)
                        answer = "GameID_Multiple_Results";
                    else if (named.Length == 1 && named[0][2] == q["password"])
                        answer = "Linked";
                    else
                        answer = "NotLinked";
                    lock (links)
                    {
                        if (answer == "Linked")
                            links.Add(link);
                        else
                            links.Remove(link);
                    }
                }
                else
                {
                    lock (links)
                        answer = links.Contains(link) ? "Linked" : "NotLinked";
                }
                StandInServer.Reply(ctx, 200, "text/plain", answer);
            });
        }
    }
}
