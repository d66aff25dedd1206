// Stand-in for the game-server master list and for the game servers it lists, not the real ones: the servers of
// each game are the rows of data/servers.txt (game, address, then the server's rules as "name=value", a
// "player=name;key=value..." field per player and "down" for a server that does not answer). The list applies the
// client's filter to those rules; numplayers is the count of the server's players.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace ComradeServer
{
    public static class MasterService
    {
        /// <summary>
        /// servers/list?game=G&amp;filter=F&amp;fields=a,b: "address\tname=value..." per server of the game that the
        /// filter keeps, with the named fields. servers/info?address=A: the server's rules as "name=value" lines
        /// and a "player=name;key=value..." line per player; 503 for a server that does not answer.
        /// </summary>
        public static void Register(StandInServer server)
        {
            server.Map("servers", ctx => Answer(server, ctx));
        }

        private static void Answer(StandInServer server, HttpListenerContext ctx)
        {
            StringBuilder text = new StringBuilder();
            switch (ctx.Request.Url.Segments.Last().Trim('/'))
            {
                case "list":
                    string filter = ctx.Request.QueryString["filter"];
                    string[] fields = (ctx.Request.QueryString["fields"] ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string[] row in server.ReadTable("servers.txt").Where(r => r[0] == ctx.Request.QueryString["game"]))
                    {
                        Dictionary<string, string> rules = Rules(row);
                        if (!String.IsNullOrEmpty(filter) && !new Filter(filter, rules).Matches())
                            continue;
                        text.Append(row[1]);
                        foreach (string field in fields)
                            text.Append("\t" + field + "=" + (rules.ContainsKey(field) ? rules[field] : ""));
                        text.AppendLine();
                    }
                    break;
                case "info":
                    string[] found = server.ReadTable("servers.txt").FirstOrDefault(r => r[1] == ctx.Request.QueryString["address"]);
                    if (found == null || found.Contains("down"))
                    {
                        StandInServer.Reply(ctx, 503, "text/plain", "no answer");
                        return;
                    }
                    foreach (KeyValuePair<string, string> rule in Rules(found))
                        text.AppendLine(rule.Key + "=" + rule.Value);
                    foreach (string player in found.Where(f => f.StartsWith("player=")))
                        text.AppendLine(player);
                    break;
                default:
                    StandInServer.Reply(ctx, 404, "text/plain", "not found");
                    return;
            }
            StandInServer.Reply(ctx, 200, "text/plain", text.ToString());
        }

        /// <summary>The rules of a server's row, with numplayers counted from its players.</summary>
        private static Dictionary<string, string> Rules(string[] row)
        {
            Dictionary<string, string> rules = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string field in row.Skip(2).Where(f => f.Contains('=') && !f.StartsWith("player=")))
                rules[field.Substring(0, field.IndexOf('='))] = field.Substring(field.IndexOf('=') + 1);
            rules["numplayers"] = row.Count(f => f.StartsWith("player=")).ToString();
            return rules;
        }

        /// <summary>
        /// A filter such as "numplayers >= 2 and (gametype = 'ctf' or gametype = 'dm') and maxplayers - numplayers
        /// >= 1": comparisons (= != &lt;&gt; &lt; &lt;= &gt; &gt;=) of rule names, numbers and quoted text, with + and -,
        /// joined by and / or, in brackets. Numbers compare as numbers, other text without case.
        /// </summary>
        private class Filter
        {
            private readonly List<string> tokens;
            private readonly Dictionary<string, string> rules;
            private int next;

            public Filter(string filter, Dictionary<string, string> rules)
            {
                tokens = Regex.Matches(filter, @"'[^']*'|[<>!]=|<>|[-+=<>()]|[^\s'<>!=()+-]+").Cast<Match>().Select(m => m.Value).ToList();
                this.rules = rules;
            }

            public bool Matches()
            {
                bool result = Or();
                if (next != tokens.Count)
                    throw new FormatException("bad filter near " + Peek());
                return result;
            }

            private string Peek()
            {
                return next < tokens.Count ? tokens[next] : "";
            }

            private bool Accept(string token)
            {
                if (!String.Equals(Peek(), token, StringComparison.OrdinalIgnoreCase))
                    return false;
                next++;
                return true;
            }

            private bool Or()
            {
                bool result = And();
                while (Accept("or"))
                    result = And() | result;
                return result;
            }

            private bool And()
            {
                bool result = Comparison();
                while (Accept("and"))
                    result = Comparison() & result;
                return result;
            }

            private bool Comparison()
            {
                if (Accept("("))
                {
                    bool inner = Or();
                    if (!Accept(")"))
                        throw new FormatException("missing )");
                    return inner;
                }
                string left = Sum();
                string op = tokens[next++];
                string right = Sum();
                double l, r;
                int order = Double.TryParse(left, NumberStyles.Float, CultureInfo.InvariantCulture, out l) &&
                            Double.TryParse(right, NumberStyles.Float, CultureInfo.InvariantCulture, out r)
                    ? l.CompareTo(r) : String.Compare(left, right, StringComparison.OrdinalIgnoreCase);
                switch (op)
                {
                    case "=": return order == 0;
                    case "!=":
                    case "<>": return order != 0;
                    case "<": return order < 0;
                    case "<=": return order <= 0;
                    case ">": return order > 0;
                    case ">=": return order >= 0;
                }
                throw new FormatException("bad operator " + op);
            }

            private string Sum()
            {
                string value = Value();
                while (Peek() == "+" || Peek() == "-")
                {
                    int sign = tokens[next++] == "+" ? 1 : -1;
                    value = (Number(value) + sign * Number(Value())).ToString(CultureInfo.InvariantCulture);
                }
                return value;
            }

            private string Value()
            {
                string token = tokens[next++];
                if (token.StartsWith("'"))
                    return token.Trim('\'');
                double number;
                if (Double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                    return token;
                return rules.ContainsKey(token) ? rules[token] : "";
            }

            private static double Number(string value)
            {
                double number;
                Double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
                return number;
            }
        }
    }
}
