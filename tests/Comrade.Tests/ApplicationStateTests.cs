using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using BelbeTia.Core;
using BelbeTia.Core.Threading;
using BelbeTia.Downloader;
using BelbeTia.GOA;
using BelbeTia.Presence;
using BelbeTia.Services;
using Comrade.Reactions;
using ComradeServer;
using Microsoft.Win32;
using Xunit;
using Record = BelbeTia.Downloader.Record;

namespace Comrade.Tests
{
    /// <summary>
    /// ApplicationState as App.OnStartup and App.Start drive it, against the stand-ins: the sign-in, chat, online
    /// mode, comrade: links, log-off and shutdown, the options kept between runs, What's New, account links and
    /// the games' locations.
    /// </summary>
    [Collection("StandIn")]
    public class ApplicationStateTests : IDisposable
    {
        private const int Alice = 1001, Bob = 1002, Carol = 1003;
        private readonly StandInFixture standIn;
        /// <summary>
        /// A new GUID per instance, and xUnit builds a new instance for each test, so no two tests
        /// or runs share a folder.
        /// </summary>
        private readonly string dataRoot = Path.Combine(Path.GetTempPath(), "comrade-state-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Every extra connection SignIn opened; Dispose disconnects each one so that none stays
        /// signed in after the test, even when an assertion failed.
        /// </summary>
        private readonly List<Connection> connections = new List<Connection>();

        public ApplicationStateTests(StandInFixture standIn)
        {
            this.standIn = standIn;
            // Set before any ApplicationState is built, so the options, profiles and feeds the
            // test saves land in its own folder; the property is static, so it holds whichever
            // test instance set it last.
            Information.DataRoot = dataRoot;
            Directory.CreateDirectory(dataRoot);
        }

        public void Dispose()
        {
            foreach (Connection c in connections)
                c.Disconnect();
            // The false argument makes a missing subtree no error, so tests that never touch the
            // subscription key still dispose without throwing.
            Registry.CurrentUser.DeleteSubKeyTree(Queue.KeySoftware + @"\Subscription", false);
            Directory.Delete(dataRoot, true);
        }

        private Connection SignIn(string login, string password)
        {
            Connection c = new Connection();
            connections.Add(c);
            // LastError becomes the assertion's message, so a refused sign-in reports the
            // connection's own error.
            Assert.True(c.Connect(login, password), c.LastError);
            return c;
        }

        /// <summary>Runs the UI thread's messages (timers, events handed to it) until <paramref name="done"/>.</summary>
        private static void Pump(Func<bool> done)
        {
            // At most 500 rounds of a 20 ms sleep, about ten seconds plus the time the events
            // take; if done is still false after them, the final assertion fails the test.
            for (int i = 0; i < 500 && !done(); i++)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(done());
        }

        /// <summary>
        /// Walks one program run in App's order: set-up and update check, start with a comrade:
        /// link, sign-in, an incoming message, online mode, two log-off attempts while a download
        /// is held, and shutdown.
        /// </summary>
        [Fact]
        public void TheProgramSignsInChatsQueuesTheLinkLogsOffAndShutsDown()
        {
            // App.OnStartup: the set-up on the UI thread, and the update check, which finds a patch.
            ApplicationSetup setup = new ApplicationSetup();
            // Events the setup hands to this hidden form run on the test thread only while Pump
            // processes messages, which is why the test pumps instead of sleeping.
            HiddenForm synchronizer = new HiddenForm("ComradeSynchronizer");
            setup.SynchronizingObject = synchronizer;
            setup.Initialize(new string[0]);
            // Put back after Initialize, so that whatever value Initialize left, the update check
            // and everything after it use this test's folder.
            Information.DataRoot = dataRoot;
            setup.CheckForUpdates();
            // The patch found here is why Notices later holds exactly one ApplicationUpdateNotice.
            Pump(() => setup.Versioning.PatchReady);

            // App.Start, launched with a comrade: link for alice.
            setup.CommandLine = new CommandLine("Comrade.exe comrade://download/?fileid=1&login=alice");
            // The link asks for file 1 for login alice. It is saved for that login and consumed
            // before sign-in, and by the time alice's LogOn returns, the queue holds one record
            // for it and file 1 is selected.
            ApplicationState state = new ApplicationState(setup);
            List<ReadyState> states = new List<ReadyState>();
            // Collects every ReadyState in order; LogOn must pass through Login, Connected and
            // Ready and raise nothing else.
            state.ReadyStateChanged += (s, e) => states.Add(state.ReadyState);
            IChatSession shown = null;
            int prompts = 0;
            // The answer to each log-off prompt: Cancel set to true keeps the user signed in, and
            // the prompt handler counts every question asked.
            bool stay = true;
            UIEvents.ShowBuddyChatEventHandler showChat = (s, e) => shown = e.ChatSession;
            UIEvents.LogOffPromptEventHandler prompt = (s, e) => { prompts++; e.Cancel = stay; };
            UIEvents.ShowBuddyChat += showChat;
            UIEvents.LogOffPrompt += prompt;
            // The stand-in's file service holds the download's first request until the test lets it go.
            ManualResetEvent held = new ManualResetEvent(false);
            // Replaces the file service. The download's first request waits up to 10 s for held
            // and then gets 503, so the download is still running while LogOff is tried. The
            // finally block registers FileService again.
            standIn.Server.Map("files", ctx => { held.WaitOne(10000); StandInServer.Reply(ctx, 503, "text/plain", "busy"); });
            try
            {
                state.Start();
                state.SaveProtocol(setup.CommandLine.Login, setup.CommandLine.ProtocolString);
                setup.CommandLine.ConsumeProtocol();
                Assert.True(state.Initialized);
                Assert.IsType<ApplicationUpdateNotice>(state.Notices.Single());

                Assert.True(state.LogOn("alice", "alice-pass"));
                Assert.Equal(new[] { ReadyState.Login, ReadyState.Connected, ReadyState.Ready }, states.ToArray());
                Record record = Queue.Instance.Records.Single();
                Assert.Equal(1, record.FileID);
                Assert.Equal(1, UIEvents.SelectedFileID);
                Assert.Equal("http://127.0.0.1:18080/redirect?ticket=" + state.Connection.GetLoginTicket() + "&url=http%3A%2F%2Fweb.example%2Fa%3Fb%3Dc",
                    ApplicationState.RedirectUrl("http://web.example/a?b=c"));

                // A message comes in with the presence timer; the link's download starts with the queue's.
                Connection bob = SignIn("bob", "bob-pass");
                bob.SendMessage(Alice, "hello alice");
                // Both the chat shown by the presence timer and the start of the download need
                // UI-thread messages, so one Pump waits for both.
                Pump(() => shown != null && Queue.IsDownloading(true));
                Assert.Equal(Bob, shown.PrimaryID);
                Assert.Equal("hello alice", shown.Messages.Single().Text);
                // The message notice now comes before the update notice that Notices held alone,
                // so newer notices go to the front.
                Assert.Equal(Bob, ((MessageNotice)state.Notices.First()).Profile.ID);

                state.SetOnlineMode(OnlineMode.Away);
                Assert.Equal(OnlineMode.Away, state.GetOnlineMode());

                // While the download runs the user is asked; staying keeps him signed in.
                Assert.False(state.LogOff());
                // The first attempt was answered with Cancel, so LogOff returned false and the
                // state is still Ready.
                Assert.Equal(ReadyState.Ready, state.ReadyState);
                // From here the prompt is answered without Cancel. LogOff returns true after two
                // prompts in all, ReadyState goes back to Login, ProfileOptions is cleared and the
                // held download stops.
                stay = false;
                Assert.True(state.LogOff());
                Assert.Equal(2, prompts);
                Assert.Equal(ReadyState.Login, state.ReadyState);
                Assert.Null(state.ProfileOptions);
                Assert.False(Queue.IsDownloading(true));
                // Nothing runs now: no question.
                Assert.True(state.CanLogOff(true));
                Assert.Equal(2, prompts);

                held.Set();
                state.Shutdown();
                Assert.True(state.ShuttingDown);
                Assert.True(Queue.IsShutdown);
            }
            finally
            {
                // Set again here so that an assertion failing earlier does not leave the handler
                // waiting; setting an event that is already set changes nothing.
                held.Set();
                FileService.Register(standIn.Server);
                UIEvents.ShowBuddyChat -= showChat;
                UIEvents.LogOffPrompt -= prompt;
                // The next tests use the same download queue.
                typeof(Queue).GetField("_shutdownState", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
                Queue.Instance.IsSuspended = false;
                synchronizer.Dispose();
            }
        }

        /// <summary>
        /// Options kept for every user and ProfileOptions kept per profile are written by one
        /// ApplicationState and read back by another. The shared ones are read in a fresh
        /// AppDomain, so this domain's Options singleton cannot answer in place of the file.
        /// </summary>
        [Fact]
        public void OptionsAndProfileOptionsWrittenInOneRunAreReadInTheNext()
        {
            Options.Instance.Skin = "Night";
            Options.Instance.StartLocation = new Point(10, 20);
            Options.Instance.AutoStart = true;
            ApplicationState state = new ApplicationState(new ApplicationSetup());
            state.LogOn("alice", "alice-pass");
            Service quake3 = state.ServiceManager.GetFromScope("quake3");
            // The LogOff below saves these; the state built later reads them back after its own
            // LogOn.
            state.ProfileOptions.PromptBeforeLogOff = false;
            state.ProfileOptions.GameSort = GameSortOption.MostPlayed;
            state.ProfileOptions.BuddyOptions[Bob].ChatSizeW = 300;
            state.ProfileOptions.ServiceOptions[quake3].LastQueryString = "mapname=q3dm17";
            state.ProfileOptions.NvidiaDriverNotice = new NoticeRecord { Dismissed = true };
            Assert.True(state.LogOff());

            // A new domain has its own statics, so Options.Instance is built afresh from the file
            // the first run wrote; passing this domain's setup lets it load the same assemblies.
            AppDomain next = AppDomain.CreateDomain("next run", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                next.SetData("DataRoot", dataRoot);
                // DoCallBack needs a static method; the values cross domains as strings through
                // SetData and GetData.
                next.DoCallBack(ReadOptions);
                // Skin, StartLocation and AutoStart are joined with bars, and a Point formats as
                // {X=10,Y=20}, so Night, (10, 20) and true give exactly this string.
                Assert.Equal("Night|{X=10,Y=20}|True", next.GetData("Options"));
            }
            finally
            {
                AppDomain.Unload(next);
                // Turned off again, after which the check below expects no Comrade value under the
                // user's Run key; a missing Run key counts as no value.
                Options.Instance.AutoStart = false;
            }
            using (RegistryKey run = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
                Assert.Null(run == null ? null : run.GetValue("Comrade"));

            state = new ApplicationState(new ApplicationSetup());
            state.LogOn("alice", "alice-pass");
            Assert.False(state.ProfileOptions.PromptBeforeLogOff);
            Assert.Equal(GameSortOption.MostPlayed, state.ProfileOptions.GameSort);
            Assert.Equal(300, state.ProfileOptions.BuddyOptions[Bob].ChatSizeW);
            // Only the width was set; the height, never set, reads back as -1 through the save and
            // the load.
            Assert.Equal(-1, state.ProfileOptions.BuddyOptions[Bob].ChatSizeH);
            Assert.Equal("mapname=q3dm17", state.ProfileOptions.ServiceOptions[quake3].LastQueryString);
            Assert.True(state.ProfileOptions.NvidiaDriverNotice.Dismissed);
            state.LogOff();
        }

        /// <summary>
        /// Alice's connection drops (she signed in elsewhere): the program stays ready and keeps when it dropped, through
        /// a reconnect that the server does not answer, until a reconnect signs her in again; a log off is no drop.
        /// </summary>
        [Fact]
        public void ADroppedConnectionIsKeptUntilItIsBack()
        {
            ApplicationState state = new ApplicationState(new ApplicationSetup());
            Assert.True(state.LogOn("alice", "alice-pass"));
            // Taken before the second sign-in, so the time in ConnectionLost can be checked to lie
            // between this moment and the one after Think.
            DateTime before = DateTime.Now;
            // Signing alice in on another connection drops this state's connection; Think is what
            // notices the drop, and the state stays Ready.
            SignIn("alice", "alice-pass");
            state.Think();
            Assert.Equal(ConnectionState.Disconnected, state.Connection.State);
            Assert.Equal(ReadyState.Ready, state.ReadyState);
            DateTime lost = state.ConnectionLost.Value;
            Assert.InRange(lost, before, DateTime.Now);

            // Every presence request is aborted, so the reconnect fails without an answer;
            // ConnectionLost must keep the first drop's time and not take a new one.
            standIn.Server.Map("presence", ctx => ctx.Response.Abort());
            try
            {
                state.Connection.Reconnect();
                Assert.Equal(ConnectionState.Disconnected, state.Connection.State);
                Assert.Equal(lost, state.ConnectionLost);
            }
            finally
            {
                // Registered again here so that the reconnect below and later tests get answers,
                // even if an assertion failed.
                PresenceService.Register(standIn.Server);
            }
            state.Connection.Reconnect();
            Assert.True(state.Connection.IsConnected);
            Assert.Null(state.ConnectionLost);

            // A second drop sets ConnectionLost again, and the LogOff after it must clear the
            // value.
            SignIn("alice", "alice-pass");
            state.Think();
            Assert.NotNull(state.ConnectionLost);
            Assert.True(state.LogOff());
            Assert.Null(state.ConnectionLost);
        }

        /// <summary>
        /// Runs in the other domain. DataRoot is set from the value passed in before
        /// Options.Instance is first touched there, so it loads the file this test's first state
        /// wrote.
        /// </summary>
        private static void ReadOptions()
        {
            Information.DataRoot = (string)AppDomain.CurrentDomain.GetData("DataRoot");
            AppDomain.CurrentDomain.SetData("Options", Options.Instance.Skin + "|" + Options.Instance.StartLocation + "|" + Options.Instance.AutoStart);
        }

        [Fact]
        public void WhatsNewShowsTheFeedAndThenOnlyWhatWasNotSeen()
        {
            ApplicationState state = new ApplicationState(new ApplicationSetup());
            int shown = 0;
            // Counts only WhatsNew screens, so other ShowUI events during sign-in do not change
            // the totals.
            UIEvents.ShowUIEventHandler show = (s, e) => shown += e.UIScreen == UIEvents.UIScreen.WhatsNew ? 1 : 0;
            UIEvents.ShowUI += show;
            try
            {
                // The first sign-in lists every item: none was seen yet.
                Assert.True(state.LogOn("alice", "alice-pass"));
                Assert.Equal(1, shown);
                // The items keep the feed's order.
                Assert.Equal(new[] { "welcome", "smartmatch" }, state.WhatsNewFeed.Items.Select(i => i.ID));
                state.LogOff();

                // With true the feed is shown again although sign-in already listed it: both items
                // come back, and a second shown event is counted.
                state.ShowWhatsNew(true);
                WhatsNew.Feed feed = state.WhatsNewFeed;
                Assert.Equal(2, shown);
                Assert.Null(feed.Error);
                Assert.Equal(new[] { "welcome", "smartmatch" }, feed.Items.Select(i => i.ID));
                Assert.Equal("http://127.0.0.1:18080/whatsnew/news.xaml", feed.CurrentItem.Template);
                // XPath positions start at 1, so Item[1] is the feed's first item.
                Assert.Equal("Welcome to Comrade", feed.Document.SelectSingleNode("ArrayOfItem/Item[1]/Title").InnerText);
                Assert.False(feed.HasPrevious);
                // After Next the current item is the second one (OriginalIndex 1) and the last
                // one, so HasNext is false.
                feed.Next();
                Assert.Equal(1, feed.CurrentItem.OriginalIndex);
                Assert.False(feed.HasNext);
                feed.Save();

                // Both items were seen: nothing new to show.
                state.ShowWhatsNew(false);
                // With false no screen is raised when nothing is new, so shown stays at 2, and the
                // feed taken earlier is left empty with no current item.
                Assert.Equal(2, shown);
                Assert.Empty(feed.Items);
                Assert.Null(feed.CurrentItem);
            }
            finally
            {
                UIEvents.ShowUI -= show;
            }
        }

        /// <summary>
        /// A game of the shipped catalogue (bf2) links with the shipped accounts of its maker; alice links in
        /// DialogsTests, so carol stands for a player not linked.
        /// </summary>
        [Fact]
        public void AnAccountIsLinkedOnlyWithItsPasswordAndAnUnambiguousName()
        {
            ApplicationState state = new ApplicationState(new ApplicationSetup());
            AccountLinkManager links = state.AccountLinkManager;
            // Links are looked up by the game's PartnerID, not by the Service.
            int partner = state.ServiceManager.GetFromScope("bf2").PartnerID;
            List<AccountLinkManager.LinkStatus> changes = new List<AccountLinkManager.LinkStatus>();
            links.LinkStatusChanged += (s, e) => changes.Add(e.Status);

            Assert.Equal(AccountLinkManager.LinkStatus.NotLinked, links.GetLinkStatus(Bob, partner));
            // A wrong password leaves the account NotLinked; a name shared by several accounts
            // gives GameID_Multiple_Results.
            Assert.Equal(AccountLinkManager.LinkStatus.NotLinked, links.Link(Bob, partner, "alice_a", "wrong"));
            Assert.Equal(AccountLinkManager.LinkStatus.GameID_Multiple_Results, links.Link(Bob, partner, "sniper", "one"));
            // The same name in capitals links with the right password, so names match without
            // regard to case.
            Assert.Equal(AccountLinkManager.LinkStatus.Linked, links.Link(Bob, partner, "ALICE_A", "gold"));
            // A new manager sees the link, so the link is kept outside the instance that made it.
            Assert.Equal(AccountLinkManager.LinkStatus.Linked, new AccountLinkManager().GetLinkStatus(Bob, partner));
            Assert.Equal(AccountLinkManager.LinkStatus.NotLinked, links.GetLinkStatus(Carol, partner));
            // One event per Link call, carrying its result, and none for GetLinkStatus: three
            // calls give three entries.
            Assert.Equal(new[] { AccountLinkManager.LinkStatus.NotLinked, AccountLinkManager.LinkStatus.GameID_Multiple_Results, AccountLinkManager.LinkStatus.Linked }, changes.ToArray());
        }

        /// <summary>
        /// A comrade's location joins its server with the game, unless the game is not installed or its
        /// patch runs; a web location is a page.
        /// </summary>
        [Fact]
        public void ALocationJoinsItsServerWithAnInstalledGame()
        {
            // The game folder lives in the test's data root, so Dispose removes it; the value
            // written under HKLM is what points the quake3 service at it.
            string folder = Path.Combine(dataRoot, "quake3");
            Directory.CreateDirectory(folder);
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\id\Quake III Arena", "INSTALLPATH", folder);
            string game = Path.Combine(folder, "quake3.exe");
            // A shell script under the game's name, so the test needs a Unix-like system. It
            // writes its arguments to args.txt and sleeps 1 s, so the process is still running for
            // the checks after the launch.
            File.WriteAllText(game, "#!/bin/sh\necho \"$@\" > \"$(dirname \"$0\")/args.txt\"\nsleep 1\n");
            // chmod +x makes the script runnable; WaitForExit ensures the mode has changed before
            // anything launches it.
            Process.Start(new ProcessStartInfo("chmod", "+x \"" + game + "\"") { UseShellExecute = false }).WaitForExit();
            List<object> told = new List<object>();
            UIEvents.ShowServiceNotInstalledEventHandler notInstalled = (s, e) => told.Add(e.Service);
            UIEvents.ShowUIEventHandler showUI = (s, e) => told.Add(e.UIScreen);
            UIEvents.ShowServiceNotInstalled += notInstalled;
            UIEvents.ShowUI += showUI;
            try
            {
                ApplicationState state = new ApplicationState(new ApplicationSetup());
                Service quake3 = state.ServiceManager.GetFromScope("quake3");
                Location server = Location.Create("quake3://10.0.0.1:27960/join");
                // A quake3 address with the join path can be followed, and so can a web page, but
                // the same address without the join path cannot.
                Assert.True(state.CanGoToLocation(server));
                Assert.True(state.CanGoToLocation("http://web.example/help"));
                Assert.False(state.CanGoToLocation("quake3://10.0.0.1:27960"));
                Assert.Same(quake3, state.GetCompatibleService(server.Protocol));

                // Starts the script as quake3. ProcessMonitor tracks it under that service while
                // it runs, and another launch is refused meanwhile.
                state.GoToLocation(server, null);
                Assert.Same(quake3, state.ProcessMonitor.Find(quake3).Service);
                Assert.False(state.CanLaunchGame(quake3, true, true, false));
                // The script ends after about 1 s; Pump waits for the monitor to drop it before
                // args.txt is read.
                Pump(() => state.ProcessMonitor.Find(quake3) == null);
                // The arguments the launch passed: the fullscreen setting first, then the joined
                // server's address.
                Assert.Equal("+set r_fullscreen 1 +connect 10.0.0.1:27960", File.ReadAllText(Path.Combine(folder, "args.txt")).Trim());

                string patch = Path.Combine(folder, "patch.exe");
                File.Copy(game, patch);
                // Watching the copy for quake3 is enough for the launch checks that follow to
                // refuse to start a game.
                state.ProcessMonitor.Watch(patch, quake3, null);
                Assert.False(state.CanLaunchGame(quake3, true, false, true));
                Service cod4 = state.ServiceManager.GetFromScope("cod4");
                // cod4 is refused while the patch runs. The patching screen is raised and then
                // cod4 is reported as not installed, in that order, and no cod4 process starts.
                state.LaunchGame(cod4);
                Assert.Equal(new object[] { UIEvents.UIScreen.CannotRunGameWhilePatching, cod4 }, told);
                Assert.Empty(state.ProcessMonitor.RunningProcesses.Where(p => p.Service == cod4));
                // The patch writes into the folder until it ends.
                Pump(() => state.ProcessMonitor.Find(quake3) == null);
            }
            finally
            {
                UIEvents.ShowServiceNotInstalled -= notInstalled;
                UIEvents.ShowUI -= showUI;
                // Removes the key even after a failure; false makes a missing key no error.
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\id\Quake III Arena", false);
            }
        }

        /// <summary>
        /// The server a player joins is his location: his comrade sees it, and can follow it, until no game runs.
        /// </summary>
        [Fact]
        public void AComradeSeesTheServerAPlayerJoinedUntilHisGameEnds()
        {
            string folder = Path.Combine(dataRoot, "quake3");
            Directory.CreateDirectory(folder);
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\id\Quake III Arena", "INSTALLPATH", folder);
            string game = Path.Combine(folder, "quake3.exe");
            // This script only sleeps 1 s, so the game ends soon after the launch.
            File.WriteAllText(game, "#!/bin/sh\nsleep 1\n");
            Process.Start(new ProcessStartInfo("chmod", "+x \"" + game + "\"") { UseShellExecute = false }).WaitForExit();
            // As App starts it: the game's end is told on the UI thread, which runs while the test pumps.
            UIThread.Install();
            HiddenForm synchronizer = new HiddenForm("ComradeSynchronizer");
            ApplicationState state = new ApplicationState(new ApplicationSetup { SynchronizingObject = synchronizer, Versioning = new Versioning() });
            state.Start();
            Connection bob = SignIn("bob", "bob-pass");
            try
            {
                Assert.True(state.LogOn("alice", "alice-pass"));
                // The request, taken in by Think and then authorized, makes bob and alice
                // comrades, so bob receives her status and location.
                bob.SendBuddyRequest(Alice, "play?");
                state.Think();
                state.Connection.AuthorizeBuddyRequest(Bob);
                Service quake3 = state.ServiceManager.GetFromScope("quake3");
                // Joining the server queried by address starts the installed script, and that
                // gives alice her location.
                state.GoToLocation(state.ServerManager.SingleServerQuery(quake3, "192.0.2.11:27960", false));

                // bob sees the change only after his own Think.
                bob.Think();
                Buddy alice = bob.Buddies[Alice];
                Assert.Equal(GPStatus.Playing, alice.Status);
                Assert.Same(quake3, state.GetCompatibleService(alice.Location.Protocol));
                Assert.Equal("192.0.2.11:27960", alice.Location.Address);
                Assert.True(state.CanGoToLocation(alice.Location));

                // bob.Think runs each round so his copy of alice's location is refreshed; it turns
                // null once the script exits and the game's end reaches the UI thread.
                Pump(() => { bob.Think(); return alice.Location == null; });
                Assert.Equal(GPStatus.Online, alice.Status);
            }
            finally
            {
                bob.DeleteBuddy(Alice);
                state.Shutdown();
                typeof(Queue).GetField("_shutdownState", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, 0);
                Queue.Instance.IsSuspended = false;
                synchronizer.Dispose();
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\id\Quake III Arena", false);
            }
        }
    }
}
