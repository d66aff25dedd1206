/*
 * Runs SmartMatch server searches, single-server queries, favourites, comrades' servers, joining
 * and redial against the game servers listed in the master list's servers.txt. The constructor
 * gives each test its own DataRoot and writes a shell script there under the game's executable
 * name, which saves its arguments to args.txt. It then points the game's registry install path at
 * that folder, so a launch can be checked by reading args.txt. Queries complete in the background,
 * so tests poll with WaitFor, which pumps the message loop between checks, and drive dialogs
 * through a timer in ShowDialog. Dispose deletes any buddies, signs off, and removes the registry
 * key and the folder.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using BelbeTia.Core;
using BelbeTia.GOA;
using BelbeTia.Presence;
using BelbeTia.Servers;
using BelbeTia.Services;
using Comrade.SmartMatch;
using Comrade.UI.WPF.SmartMatch;
using Microsoft.Win32;
using Xunit;

namespace Comrade.Tests
{
    /// <summary>
    /// SmartMatch against the master list stand-in (the quake3 servers of its servers.txt): searches with the rule
    /// filters, single servers, favourites, comrades' servers, joining and redial.
    /// </summary>
    [Collection("StandIn")]
    public class SmartMatchTests : IDisposable
    {
        /// <summary>
        /// The fixture's DataDir holds servers.txt, which the redial test edits and then restores.
        /// </summary>
        private readonly StandInFixture standIn;
        private readonly ApplicationState state;
        private readonly Service quake3;
        /// <summary>
        /// The game's registry key. The constructor writes INSTALLPATH under it, and Dispose
        /// removes the whole key.
        /// </summary>
        private const string Quake3Key = @"HKEY_LOCAL_MACHINE\SOFTWARE\id\Quake III Arena";

        public SmartMatchTests(StandInFixture standIn)
        {
            this.standIn = standIn;
            Information.DataRoot = Path.Combine(Path.GetTempPath(), "comrade-smartmatch-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Information.DataRoot);
            // The game: a script that writes its arguments beside it and runs for a second.
            File.WriteAllText(Path.Combine(Information.DataRoot, "quake3.exe"), "#!/bin/sh\necho \"$@\" > \"$(dirname \"$0\")/args.txt\"\nsleep 1\n");
            // The script must be executable before anything launches it, so the chmod process is
            // waited for.
            Process.Start(new ProcessStartInfo("chmod", "+x \"" + Path.Combine(Information.DataRoot, "quake3.exe") + "\"") { UseShellExecute = false }).WaitForExit();
            Registry.SetValue(Quake3Key, "INSTALLPATH", Information.DataRoot);
            state = new ApplicationState(new ApplicationSetup());
            // The service is looked up by its scope name, and every test queries through it.
            quake3 = App.ServiceManager.GetFromScope("quake3");
        }

        public void Dispose()
        {
            if (state.Connection.IsConnected)
            {
                foreach (Buddy b in state.Connection.Buddies.ToList())
                    state.Connection.DeleteBuddy(b.ID);
                state.LogOff();
            }
            // With false, DeleteSubKeyTree does not throw when the key is already missing.
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\id\Quake III Arena", false);
            Directory.Delete(Information.DataRoot, true);
        }

        private static void WaitFor(Func<bool> done)
        {
            // Up to 500 tries 20 ms apart, at least about 10 seconds. DoEvents lets timers and
            // UI-thread callbacks run between checks, and the final Assert fails the test on
            // timeout.
            for (int i = 0; i < 500 && !done(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(done());
        }

        /// <summary>Shows the dialog, calling tick every 50 ms while it is open; it is closed after 20 seconds.</summary>
        private static DialogResult ShowDialog(Func<Form> create, Action<Form> tick)
        {
            Form form = create();
            // A Windows Forms timer ticks on the modal dialog's own message loop, so tick runs on
            // the UI thread while ShowDialog blocks.
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                DateTime end = DateTime.Now.AddSeconds(20);
                // A Close from the timeout, with no DialogResult set, makes ShowDialog return
                // Cancel, so a test that expects OK or Retry fails rather than hangs.
                timer.Tick += delegate { if (DateTime.Now > end) form.Close(); else tick(form); };
                timer.Start();
                return form.ShowDialog();
            }
        }

        private static QueryResult Complete(QueryResult query)
        {
            WaitFor(() => query.State == QueryState.Complete);
            return query;
        }

        [Fact]
        public void SearchWithTheGamesRulesListsTheMatchingServersAndKeepsTheUsersRules()
        {
            UIThread.Install();
            Assert.True(state.LogOn("alice", "alice-pass"));
            SmartMatchInfo info = new SmartMatchInfo();
            info.Service = quake3;
            // The filter hosts follow the game's rule order.
            Assert.Equal(new[] { "playercount", "password", "country", "gametype" }, info.RuleHosts.Select(h => h.GameRule.Name));
            Assert.True(info.IsDefaultSearch);
            // Setting Service starts the default search, so the test waits until three servers are
            // listed and the search has stopped.
            WaitFor(() => info.ServerInfoList.Count == 3 && !info.IsSearching);
            Assert.Equal(new[] { "192.0.2.10:27960", "192.0.2.11:27960", "192.0.2.14:27960" }, info.ServerInfoList.Select(i => i.JoinIPAndPort).OrderBy(a => a));
            ComboBoxHost gametype = (ComboBoxHost)info.FindHost("gametype");
            Assert.Equal(new[] { "ctf", "ffa" }, gametype.Values.Select(v => v.Key).OrderBy(k => k));

            // Giving a filter a user value makes the search non-default, and Search runs a new
            // query with it.
            gametype.UserValue = "ctf";
            Assert.False(info.IsDefaultSearch);
            info.Search();
            WaitFor(() => !info.IsSearching && info.ServerInfoList.Count == 1);
            // The other ctf server with no password does not answer, so it is not listed.
            Assert.Equal("Capture Zone", info.ServerInfoList[0].Name);
            ServerData server = info.ServerInfoList[0].ServerData;
            Assert.True(server.Ping < ServerData.NoPing);
            Assert.Equal(new[] { "Sarge", "Doom", "Major" }, server.Players.Select(p => p.player));
            Assert.Equal("12", server.Players[0].PlayerInfo["score"]);
            Assert.Equal(13, server.OpenSlots());
            // The query string is the default clauses with gametype's clause appended, all joined
            // with "and". Compare it with the default string checked after RestoreDefaultSearch.
            Assert.Equal("numplayers <= 64 and maxplayers - numplayers >= 1 and password = 0 and gametype = 'ctf'", App.ProfileOptions.ServiceOptions[quake3].LastQueryString);
            // Saving here is what lets the new SmartMatchInfo below start with the ctf value.
            info.SaveUserSettings();
            // A tab switch sets no game, then the same game again: its filters and servers are back.
            info.Service = null;
            Assert.False(info.IsSearching);
            info.Service = quake3;
            Assert.Equal(4, info.RuleHosts.Count);
            Assert.Equal("ctf", info.FindHost("gametype").UserValue);
            WaitFor(() => !info.IsSearching && info.ServerInfoList.Count == 1);
            info.CleanUp();

            SmartMatchInfo again = new SmartMatchInfo();
            again.Service = quake3;
            Assert.Equal("ctf", again.FindHost("gametype").UserValue);
            Assert.False(again.IsDefaultSearch);
            string announced = null;
            again.FindHost("gametype").PropertyChanged += (s, e) => announced = e.PropertyName;
            again.RestoreDefaultSearch();
            Assert.True(again.IsDefaultSearch);
            // The filter's control is told of the default value.
            Assert.Equal("UserValue", announced);
            Assert.Equal("numplayers <= 64 and maxplayers - numplayers >= 1 and password = 0", App.ProfileOptions.ServiceOptions[quake3].LastQueryString);
            // A text rule, which has no filter control, does not keep the rules after it from loading.
            string rules = Path.Combine(Information.DataRoot, "server.query.xml");
            File.WriteAllText(rules, "<ArrayOfGameRule><GameRule Name=\"hostname\" Control=\"TextBox\" Query=\"hostname = '{0}'\" />"
                + "<GameRule Name=\"mapname\" Control=\"ComboBox\" Query=\"mapname = '{0}'\" /></ArrayOfGameRule>");
            // LoadRules still reports success even though the text rule gets no filter host.
            Assert.True(again.LoadRules(rules, GameRule.RuleOrigin.GameProfile));
            Assert.Null(again.FindHost("hostname"));
            Assert.NotNull(again.FindHost("mapname"));
            again.CleanUp();
        }

        [Fact]
        public void ListOnlyQueryGivesTheRuleValuesAndCounts()
        {
            UIThread.Install();
            ArrayList rules = new ArrayList { new RuleDescription("gametype", typeof(string)), new RuleDescription("numplayers", typeof(int)) };
            // The servers come back in the Listed state with their rule values, and the counts
            // include every listed server.
            QueryResult query = Complete(state.ServerManager.ServerQuery(quake3, rules, null, null, null, true));
            Assert.Equal(6, query.ServerCount);
            // ServerPlayerCount is the total number of players over the listed servers.
            Assert.Equal(8, query.ServerPlayerCount);
            Assert.Equal(new ArrayList { "ctf", "ffa" }, query.GetRuleValues("gametype"));
            Assert.Equal(ServerDataState.Listed, query.GetServer(0, false).State);
        }

        [Fact]
        public void ServerQueriedAndMadeFavouriteIsKeptForTheUser()
        {
            UIThread.Install();
            Assert.True(state.LogOn("alice", "alice-pass"));
            ServerInfo info = new ServerInfo(quake3, "", "192.0.2.11:27960");
            Assert.False(info.IsFavorite);
            // Query runs in the background, so the name is polled for.
            info.Query(false);
            WaitFor(() => info.Name == "Frag Hall");
            Assert.Equal(2, info.ServerData.Players.Count);
            // A full server's redial is offered as soon as its answer tells it is full.
            ServerInfo full = new ServerInfo(quake3, "", "192.0.2.12:27960");
            bool redial = false;
            // The flag is combined with |=, so a later change back to disabled cannot clear it.
            full.PropertyChanged += (s, e) => redial |= e.PropertyName == "IsRedialEnabled" && full.IsRedialEnabled;
            full.Query(false);
            WaitFor(() => redial);

            ProfileServers servers = ProfileServers.Get(quake3);
            // The favourite is keyed by its join address. Save writes the profile's per-game
            // servers file, which is read back below.
            servers.AddFavorite(info.Name, info.JoinIPAndPort);
            servers.Save();
            // A new ServerInfo for the same address sees the saved favourite.
            Assert.True(new ServerInfo(quake3, "", "192.0.2.11:27960").IsFavorite);

            ProfileServers saved = (ProfileServers)Serializer.XmlDeserialize(Path.Combine(state.Connection.ConnectedProfile.DataRoot, "quake3.servers.xml"), typeof(ProfileServers));
            Assert.Equal("Frag Hall", saved.Favorites["192.0.2.11:27960"].Name);
        }

        /// <summary>The server list's ping order and the rules list of the SmartMatch page.</summary>
        [Fact]
        public void ServersNotYetQueriedSortTogetherAndARuleWithNoValueIsLeftOut()
        {
            UIThread.Install();
            Assert.True(state.LogOn("alice", "alice-pass"));
            ServerInfo first = new ServerInfo(quake3, "", "192.0.2.10:27960");
            ServerInfo second = new ServerInfo(quake3, "", "192.0.2.11:27960");
            PingSort sort = new PingSort();
            // Two servers that have not been queried compare as equal in either order, so they
            // sort together.
            Assert.Equal(0, sort.Compare(first, second));
            Assert.Equal(0, sort.Compare(second, first));

            TranslatedRulesList rules = new TranslatedRulesList();
            // A rule whose value is null is left out, leaving only mapname.
            rules.RulesHash = new DictionaryHash { { "mapname", "q3dm6" }, { "sv_hostname", null } };
            Assert.Equal("q3dm6", Assert.Single(rules).Value);
        }

        [Fact]
        public void ComradesOnServersOfTheGameAreListed()
        {
            UIThread.Install();
            // Bob's Connection is made directly here, so the finally block removes his buddy and
            // disconnects it.
            Connection bob = new Connection();
            Assert.True(bob.Connect("bob", "bob-pass"));
            try
            {
                Assert.True(state.LogOn("alice", "alice-pass"));
                bob.SendBuddyRequest(1001, "play?");
                state.Think();
                state.Connection.AuthorizeBuddyRequest(1002);
                BuddiesPlayingList playing = new BuddiesPlayingList();
                // WireEvents(true) makes the list follow buddy updates, and WireEvents(false) at
                // the end unhooks it.
                playing.WireEvents(true);
                playing.Service = quake3;
                Assert.Empty(playing);

                // A Playing status whose location scheme names this game lists Bob. A location for
                // another game's scheme removes him.
                bob.SetStatus(GPStatus.Playing, "", "quake3://192.0.2.10:27960/join");
                state.Think();
                Assert.Equal(1002, Assert.Single(playing).ID);
                bob.SetStatus(GPStatus.Playing, "", "cod4://192.0.2.20:28960/join");
                state.Think();
                Assert.Empty(playing);
                playing.WireEvents(false);
            }
            finally
            {
                bob.DeleteBuddy(1001);
                bob.Disconnect();
            }
        }

        [Fact]
        public void JoiningAServerWithAPlaceStartsItsGameThereAndCountsItAsRecent()
        {
            UIThread.Install();
            Assert.True(state.LogOn("alice", "alice-pass"));
            // The tick does nothing, so the form reaches OK by itself, joining the server and
            // launching the game, before the 20-second close would give Cancel.
            Assert.Equal(DialogResult.OK, ShowDialog(() => new ServerFullForm(quake3, "192.0.2.11:27960"), delegate { }));
            ServerRecord recent = ProfileServers.Get(quake3).FindRecent("192.0.2.11:27960");
            Assert.Equal("Frag Hall", recent.Name);
            Assert.Equal(1, recent.PlayCount);

            // The play time counts once the game has ended.
            WaitFor(() => recent.TotalPlayTime > TimeSpan.Zero);
            // The launch passes the fullscreen setting and a connect to the joined server, as the
            // script recorded them.
            Assert.Equal("+set r_fullscreen 1 +connect 192.0.2.11:27960", File.ReadAllText(Path.Combine(Information.DataRoot, "args.txt")).Trim());
        }

        [Fact]
        public void AutoJoinJoinsTheFirstAnsweringServerOfTheFilterOrSaysNoneWasFound()
        {
            UIThread.Install();
            Assert.True(state.LogOn("alice", "alice-pass"));
            // The timer is used only by the second half, to find and close the dialog that says
            // none was found.
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                // Of the two open ctf servers without a password one does not answer.
                App.ProfileOptions.ServiceOptions[quake3].LastQueryString = "maxplayers - numplayers >= 1 and password = 0 and gametype = 'ctf'";
                // LaunchAutoJoin filters with the game's stored LastQueryString, set just above.
                AutoJoinForm.LaunchAutoJoin(quake3);
                WaitFor(() => File.Exists(Path.Combine(Information.DataRoot, "args.txt")));
                Assert.Equal("+set r_fullscreen 1 +connect 192.0.2.10:27960", File.ReadAllText(Path.Combine(Information.DataRoot, "args.txt")).Trim());

                // None found: the message is told and the dialog stays open until it is closed.
                App.ProfileOptions.ServiceOptions[quake3].LastQueryString = "gametype = 'tdm'";
                bool told = false;
                // LaunchAutoJoin blocks until its dialog closes, so this tick must find the
                // message and close it for the call to return with told set.
                timer.Tick += delegate
                {
                    // The last form in OpenForms is taken as the one opened most recently.
                    Form top = Application.OpenForms.Cast<Form>().LastOrDefault();
                    told |= top != null && top.Text == "No Servers Found";
                    if (told && top != null)
                        top.Close();
                };
                timer.Start();
                AutoJoinForm.LaunchAutoJoin(quake3);
                Assert.True(told);
            }
        }

        [Fact]
        public void FullServerIsRedialedUntilAPlaceOpens()
        {
            UIThread.Install();
            // The tick clicks redial as soon as it is enabled, which ends the dialog with Retry
            // and puts the server into the redial list.
            Assert.Equal(DialogResult.Retry, ShowDialog(() => new ServerFullForm(quake3, "192.0.2.12:27960"), form =>
            {
                Button redial = (Button)form.Controls.Find("redial", false)[0];
                if (redial.Enabled)
                    redial.PerformClick();
            }));
            ServerData full = Assert.Single(state.ServerManager.Redial);
            Assert.True(full.ServerRedial);
            Assert.Equal(0, full.OpenSlots());

            ServerData changed = null;
            // Only a change that opens a place is recorded.
            state.ServerManager.Redial.ServerDataChanged += (s, data) => { if (data.OpenSlots() > 0) changed = data; };
            string servers = Path.Combine(standIn.DataDir, "servers.txt");
            string before = File.ReadAllText(servers);
            try
            {
                // Raising the server's maxplayers in servers.txt opens one place, and the redial
                // list reports the same ServerData object.
                File.WriteAllText(servers, before.Replace("Full House\tgametype=ffa\tmapname=q3dm6\tmaxplayers=2", "Full House\tgametype=ffa\tmapname=q3dm6\tmaxplayers=3"));
                WaitFor(() => changed != null);
                Assert.Same(full, changed);
            }
            finally
            {
                // The file is restored and the redial list cleared, so later tests see the
                // original server and no pending redial.
                File.WriteAllText(servers, before);
                state.ServerManager.Redial.Clear();
            }
            // Redial is switched off for the server once it has a place.
            Assert.False(full.ServerRedial);
        }
    }
}
