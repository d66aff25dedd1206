// Stand-in for the presence (sign-in, buddies and chat) server, not the real one: the accounts come from
// data/accounts.txt; sessions, buddy lists, requests, blocks, statuses, locations and messages are kept in
// memory while it runs, and each signed-in client takes what concerns it when it asks for its events.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace ComradeServer
{
    public static class PresenceService
    {
        /// <summary>A session that has not asked anything for this long is signed out.</summary>
        private static readonly TimeSpan timeout = TimeSpan.FromSeconds(60);
        private static readonly object sync = new object();
        private static Dictionary<int, Account> accounts = new Dictionary<int, Account>();

        /// <summary>
        /// One line of accounts.txt: id, email, unique nick, password, first name, last name, birth date
        /// (yyyy-mm-dd), country code, zip code, own messenger name ("Network:name"), contacts on other
        /// messengers ("Network:name,..."), ambassador (1 or empty); and what happens while the server runs.
        /// </summary>
        private class Account
        {
            public string[] Row = new string[12];
            public int Id;
            public string NickName;
            public int Mask;
            public string Session;
            public string Ticket;
            public DateTime LastSeen;
            public DateTime LoginTime;
            public DateTime LastOnline = DateTime.MinValue;
            public double LastSeconds;
            public int Status;
            public string StatusText = string.Empty;
            public string Location = string.Empty;
            /// <summary>Buddies by profile ID; true while the buddy has not authorized the request.</summary>
            public Dictionary<int, bool> Buddies = new Dictionary<int, bool>();
            /// <summary>Requests received and not yet answered, by sender.</summary>
            public Dictionary<int, string> Requests = new Dictionary<int, string>();
            public HashSet<int> Ignored = new HashSet<int>();
            public List<string> Events = new List<string>();
        }

        public static void Register(StandInServer server)
        {
            Dictionary<int, Account> loaded = new Dictionary<int, Account>();
            foreach (string[] row in server.ReadTable("accounts.txt"))
            {
                Account account = new Account();
                Array.Copy(row, account.Row, Math.Min(row.Length, account.Row.Length));
                for (int i = 0; i < account.Row.Length; i++)
                    account.Row[i] = (account.Row[i] ?? string.Empty).Trim();
                account.Id = int.Parse(account.Row[0]);
                account.NickName = account.Row[2];
                loaded[account.Id] = account;
            }
            lock (sync)
                accounts = loaded;
            server.Map("presence", Answer);
        }

        /// <summary>
        /// presence/COMMAND?s=SESSION&amp;...: every answer is lines of tab-separated, URL-escaped fields.
        /// An unknown session gets 401, a refused request 403 or 404 with the reason.
        /// </summary>
        private static void Answer(HttpListenerContext ctx)
        {
            string[] segments = ctx.Request.Url.AbsolutePath.Trim('/').Split('/');
            string command = segments.Length > 1 ? segments[1] : string.Empty;
            Dictionary<string, string> q = new Dictionary<string, string>();
            string raw = ctx.Request.RawUrl;
            if (raw.Contains("?"))
            {
                foreach (string pair in raw.Substring(raw.IndexOf('?') + 1).Split('&'))
                {
                    int eq = pair.IndexOf('=');
                    if (eq > 0)
                        q[pair.Substring(0, eq)] = Uri.UnescapeDataString(pair.Substring(eq + 1));
                }
            }

            List<string> lines = new List<string>();
            int status;
            lock (sync)
            {
                foreach (Account gone in accounts.Values.Where(a => a.Session != null && DateTime.Now - a.LastSeen > timeout).ToList())
                    Logout(gone);
                if (command == "login")
                {
                    status = Login(q, lines);
                }
                else
                {
                    string session;
                    q.TryGetValue("s", out session);
                    Account me = accounts.Values.FirstOrDefault(a => a.Session != null && a.Session == session);
                    if (me == null)
                    {
                        status = 401;
                        lines.Add("The session is not signed in.");
                    }
                    else
                    {
                        me.LastSeen = DateTime.Now;
                        status = Do(command, me, q, lines);
                    }
                }
            }
            StandInServer.Reply(ctx, status, "text/plain", string.Join("\n", lines));
        }

        private static int Login(Dictionary<string, string> q, List<string> lines)
        {
            string login = q.ContainsKey("login") ? q["login"] : string.Empty;
            Account me = accounts.Values.FirstOrDefault(a =>
                string.Equals(a.Row[1], login, StringComparison.OrdinalIgnoreCase) || string.Equals(a.Row[2], login, StringComparison.OrdinalIgnoreCase));
            if (me == null)
            {
                lines.Add("There is no account with that email or unique nick.");
                return 403;
            }
            if (!q.ContainsKey("password") || q["password"] != me.Row[3])
            {
                lines.Add("The password is wrong.");
                return 403;
            }

            // A new sign-in ends the account's other session.
            me.Session = Guid.NewGuid().ToString("N");
            me.Ticket = Guid.NewGuid().ToString("N");
            me.LastSeen = me.LoginTime = DateTime.Now;
            me.Status = 1;
            me.StatusText = me.Location = string.Empty;
            me.Events.RemoveAll(e => !e.StartsWith("message"));
            foreach (KeyValuePair<int, string> request in me.Requests)
                me.Events.Add(Line("request", request.Key.ToString(), DateTime.Now.Ticks.ToString(), request.Value));
            NotifyBuddies(me);
            lines.Add(Line(me.Session, me.Id.ToString(), me.Id.ToString(), me.Ticket));
            return 200;
        }

        private static void Logout(Account me)
        {
            me.Session = null;
            me.LastOnline = DateTime.Now;
            me.LastSeconds = (DateTime.Now - me.LoginTime).TotalSeconds;
            me.Status = 0;
            me.StatusText = me.Location = string.Empty;
            me.Events.RemoveAll(e => !e.StartsWith("message"));
            NotifyBuddies(me);
        }

        private static int Do(string command, Account me, Dictionary<string, string> q, List<string> lines)
        {
            Account other = null;
            string id;
            if (q.TryGetValue(command == "message" ? "to" : "id", out id))
            {
                int n;
                if (!int.TryParse(id, out n) || !accounts.TryGetValue(n, out other))
                {
                    if (command != "profile")
                    {
                        lines.Add("There is no such player.");
                        return 404;
                    }
                    return 200;
                }
            }
            string text = q.ContainsKey("text") ? q["text"] : string.Empty;

            switch (command)
            {
                case "logout":
                    Logout(me);
                    break;
                case "events":
                    lines.AddRange(me.Events);
                    me.Events.Clear();
                    break;
                case "status":
                    me.Status = int.Parse(q["status"]);
                    me.StatusText = text;
                    me.Location = q.ContainsKey("location") ? q["location"] : string.Empty;
                    NotifyBuddies(me);
                    break;
                case "buddies":
                    lines.AddRange(me.Buddies.Keys.Select(b => BuddyLine(me, b)));
                    break;
                case "profile":
                    lines.Add(ProfileLine(other));
                    break;
                case "search":
                    lines.AddRange(accounts.Values.Where(a => a != me && Matches(a, text)).Select(ProfileLine));
                    break;
                case "reverse":
                    lines.AddRange(accounts.Values.Where(a => a.Buddies.ContainsKey(me.Id) && !a.Buddies[me.Id]).Select(ProfileLine));
                    break;
                case "addbuddy":
                    if (other == me)
                    {
                        lines.Add("A player cannot be his own buddy.");
                        return 403;
                    }
                    if (!me.Buddies.ContainsKey(other.Id))
                    {
                        me.Buddies[other.Id] = true;
                        if (!other.Ignored.Contains(me.Id))
                        {
                            other.Requests[me.Id] = text;
                            other.Events.Add(Line("request", me.Id.ToString(), DateTime.Now.Ticks.ToString(), text));
                        }
                    }
                    lines.Add(BuddyLine(me, other.Id));
                    break;
                case "authorize":
                    if (!me.Requests.Remove(other.Id))
                    {
                        lines.Add("That player has not asked to be a buddy.");
                        return 404;
                    }
                    other.Buddies[me.Id] = false;
                    me.Buddies[other.Id] = false;
                    Tell(other, BuddyLine(other, me.Id));
                    lines.Add(BuddyLine(me, other.Id));
                    break;
                case "deny":
                    me.Requests.Remove(other.Id);
                    if (other.Buddies.ContainsKey(me.Id) && other.Buddies[me.Id])
                    {
                        other.Buddies.Remove(me.Id);
                        Tell(other, Line("delbuddy", me.Id.ToString()));
                    }
                    break;
                case "delbuddy":
                    me.Buddies.Remove(other.Id);
                    if (other.Buddies.Remove(me.Id))
                        Tell(other, Line("delbuddy", me.Id.ToString()));
                    lines.Add(Line("delbuddy", other.Id.ToString()));
                    break;
                case "ignore":
                    me.Ignored.Add(other.Id);
                    me.Requests.Remove(other.Id);
                    break;
                case "message":
                    // A message to a player who blocks the sender is dropped; one to a player who is
                    // signed out waits for his next sign-in.
                    if (!other.Ignored.Contains(me.Id))
                        other.Events.Add(Line("message", me.Id.ToString(), DateTime.Now.Ticks.ToString(), text));
                    break;
                case "bigbuddies":
                    lines.AddRange(accounts.Values.Where(a => a.Row[11] == "1").Select(a => a.Id.ToString()));
                    break;
                case "profilebuddies":
                    lines.AddRange(other.Buddies.Where(b => !b.Value).Select(b => b.Key.ToString()));
                    break;
                case "profiledata":
                    bool online = other.Session != null;
                    lines.Add(Line(other.Buddies.Count(b => !b.Value).ToString(),
                        ((long)(online ? (DateTime.Now - other.LoginTime).TotalSeconds : other.LastSeconds)).ToString(),
                        (online ? DateTime.Now : other.LastOnline).Ticks.ToString(), string.Empty));
                    break;
                case "setmask":
                    me.Mask = int.Parse(q["mask"]);
                    lines.Add(ProfileLine(me));
                    break;
                case "setprofile":
                    me.NickName = q["nick"];
                    me.Row[4] = q["firstname"];
                    me.Row[5] = q["lastname"];
                    me.Row[6] = q["birth"];
                    me.Row[7] = q["country"];
                    me.Row[8] = q["zip"];
                    lines.Add(ProfileLine(me));
                    break;
                case "buddysync":
                    foreach (string contact in me.Row[10].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        string[] im = contact.Trim().Split(':');
                        foreach (Account a in accounts.Values.Where(a => string.Equals(a.Row[9], contact.Trim(), StringComparison.OrdinalIgnoreCase)))
                            lines.Add(Line(a.Id.ToString(), im[0], im.Length > 1 ? im[1] : string.Empty));
                    }
                    break;
                default:
                    lines.Add("Unknown command.");
                    return 404;
            }
            return 200;
        }

        private static bool Matches(Account a, string text)
        {
            if (text.Length == 0)
                return false;
            string name = a.Row[4] + " " + a.Row[5];
            return new[] { a.Row[1], a.Row[2], a.NickName, name }.Any(f => f.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>Tells every signed-in player who has this one as a buddy about his status.</summary>
        private static void NotifyBuddies(Account me)
        {
            foreach (Account a in accounts.Values.Where(a => a.Buddies.ContainsKey(me.Id) && !a.Buddies[me.Id]))
                Tell(a, BuddyLine(a, me.Id));
        }

        /// <summary>Queues a line for a player only while he is signed in; he reads his buddy list anew at sign-in.</summary>
        private static void Tell(Account a, string line)
        {
            if (a.Session != null)
                a.Events.Add(line);
        }

        /// <summary>buddy, ID, pending (0/1), status, status text, location; a pending buddy shows offline.</summary>
        private static string BuddyLine(Account owner, int id)
        {
            bool pending = owner.Buddies[id];
            Account b = accounts[id];
            bool shown = !pending && b.Session != null;
            return Line("buddy", id.ToString(), pending ? "1" : "0", shown ? b.Status.ToString() : "0",
                shown ? b.StatusText : string.Empty, shown ? b.Location : string.Empty);
        }

        /// <summary>profile, ID, unique nick, nick, email, first name, last name, birth date, country, zip, public mask.</summary>
        private static string ProfileLine(Account a)
        {
            return Line("profile", a.Row[0], a.Row[2], a.NickName, a.Row[1], a.Row[4], a.Row[5], a.Row[6], a.Row[7], a.Row[8], a.Mask.ToString());
        }

        private static string Line(params string[] fields)
        {
            return string.Join("\t", fields.Select(f => Uri.EscapeDataString(f ?? string.Empty)));
        }
    }
}
