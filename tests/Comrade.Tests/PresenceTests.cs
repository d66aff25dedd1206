/*
 * Exercises the presence Connection and the ApplicationState built on it against the accounts with
 * profile IDs 1001, 1002 and 1003. Each test signs in through SignIn, which records every
 * Connection so that Dispose can delete any buddies it made and disconnect it. The accounts are
 * shared between tests, so this cleanup keeps the next test's buddy checks from seeing old
 * friendships. The tests read a receiver's events only after calling its Think (or the state's
 * Think), so they alternate an action on one side with Think on the other. Each instance points
 * the static Information.DataRoot at its own temporary folder and deletes that folder in Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelbeTia.Core;
using BelbeTia.GOA;
using BelbeTia.Presence;
using Xunit;

namespace Comrade.Tests
{
    /// <summary>
    /// Sign-in, comrades, statuses, requests, chat and profiles through BelbeTia.Presence.Connection
    /// against the presence stand-in (accounts alice 1001, bob 1002, carol 1003 of its accounts.txt).
    /// </summary>
    [Collection("StandIn")]
    public class PresenceTests : IDisposable
    {
        /// <summary>
        /// Profile IDs of the three accounts. Assertions compare against these IDs rather than the
        /// login names.
        /// </summary>
        private const int Alice = 1001, Bob = 1002, Carol = 1003;
        /// <summary>
        /// Every Connection made by SignIn, so Dispose can end its session even when an assertion
        /// fails partway through a test.
        /// </summary>
        private readonly List<Connection> connections = new List<Connection>();
        /// <summary>
        /// Set only by the tests that drive ApplicationState and null otherwise, which is what
        /// Dispose checks first.
        /// </summary>
        private ApplicationState state;

        public PresenceTests()
        {
            // A folder name made unique by a Guid in "N" form (no dashes), so saved profiles,
            // groups and chat history never carry over between tests. Because DataRoot is static,
            // this depends on xUnit not running tests of the same collection in parallel.
            Information.DataRoot = Path.Combine(Path.GetTempPath(), "comrade-presence-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Information.DataRoot);
        }

        public void Dispose()
        {
            // Buddies are deleted before logging off because the accounts are shared: a friendship
            // left on the server would break later IsBuddy and count assertions.
            if (state != null && state.Connection.IsConnected)
            {
                // The buddy list is copied first, because DeleteBuddy changes the live collection
                // while the loop would still be enumerating it.
                foreach (Buddy b in new List<Buddy>(state.Connection.Buddies))
                    state.Connection.DeleteBuddy(b.ID);
                state.LogOff();
            }
            foreach (Connection c in connections)
            {
                if (c.IsConnected)
                {
                    foreach (Buddy b in new List<Buddy>(c.Buddies))
                        c.DeleteBuddy(b.ID);
                    c.Disconnect();
                }
            }
            // The recursive delete also removes every file the test wrote under DataRoot.
            Directory.Delete(Information.DataRoot, true);
        }

        private Connection SignIn(string login, string password)
        {
            // The Connection is recorded before Connect, so even a failed sign-in is cleaned up.
            // LastError becomes the assertion message when Connect returns false.
            Connection c = new Connection();
            connections.Add(c);
            Assert.True(c.Connect(login, password), c.LastError);
            return c;
        }

        [Fact]
        public void SignInByNickOrEmailAndSignOut()
        {
            Connection c = SignIn("alice", "alice-pass");
            Assert.Equal(ConnectionState.Connected, c.State);
            Assert.Equal(Alice, c.ConnectedProfile.ID);
            Assert.Equal("alice@example.com", c.ConnectedProfile.Email);
            Assert.False(string.IsNullOrEmpty(c.GetLoginTicket()));

            // A deliberate Disconnect leaves the state Uninitialized, whereas failed sign-ins and
            // dropped sessions leave it Disconnected, as the tests below show.
            c.Disconnect();
            Assert.Equal(ConnectionState.Uninitialized, c.State);
            Assert.Null(c.ConnectedProfile);

            // The email is given with different letter case and still resolves to the same
            // profile, so the login lookup accepts an email and ignores case.
            Assert.Equal(Alice, SignIn("ALICE@example.com", "alice-pass").ConnectedProfile.ID);
        }

        [Fact]
        public void WrongPasswordOrUnknownAccountGivesTheError()
        {
            Connection c = new Connection();
            int errors = 0;
            // Error is counted to show that each failed Connect raises it exactly once, which
            // makes 2 after the two failures below.
            c.Error += delegate { errors++; };

            Assert.False(c.Connect("alice", "wrong"));
            Assert.Equal(ConnectionState.Disconnected, c.State);
            Assert.Equal(DisconnectReason.LoginFailed, c.DisconnectReason);
            Assert.Contains("password", c.LastError);

            // The same Connection is reused after a failure, and an unknown login gives a
            // different message than a wrong password.
            Assert.False(c.Connect("nobody", "alice-pass"));
            Assert.Contains("no account", c.LastError);
            Assert.Equal(2, errors);
            Assert.Null(c.ConnectedProfile);
        }

        /// <summary>
        /// A signed-in elsewhere ends the first session: it drops with a socket error on its next
        /// Think, and Reconnect signs it in again.
        /// </summary>
        [Fact]
        public void DropAndReconnect()
        {
            Connection first = SignIn("bob", "bob-pass");
            // A second sign-in to the same account. The first Connection learns of it only when
            // its Think runs.
            SignIn("bob", "bob-pass");

            first.Think();
            Assert.Equal(ConnectionState.Disconnected, first.State);
            Assert.Equal(DisconnectReason.SocketError, first.DisconnectReason);

            // Reconnect takes no credentials, so it signs in again with those of the earlier
            // Connect.
            first.Reconnect();
            Assert.True(first.IsConnected);
        }

        [Fact]
        public void RequestAcceptStatusAndRemove()
        {
            Connection a = SignIn("alice", "alice-pass");
            Connection b = SignIn("bob", "bob-pass");
            Message request = null;
            b.BuddyRequestReceived += (s, e) => request = e.Message;

            // On the sender's side the request is pending at once, but the target counts as a
            // buddy only after it is accepted.
            a.SendBuddyRequest(Bob, "be my comrade");
            Assert.True(a.IsPendingBuddy(Bob));
            Assert.False(a.IsBuddy(Bob));
            // BuddyRequestReceived fires only inside b.Think, so request stays null until this
            // call.
            b.Think();
            Assert.Equal(Alice, request.From);
            Assert.Equal(Bob, request.To);
            Assert.Equal("be my comrade", request.Text);

            // The authorizing side's list updates at once (b.IsBuddy is checked with no further
            // b.Think), while the asker needs a.Think to see the acceptance.
            b.AuthorizeBuddyRequest(Alice);
            a.Think();
            Assert.True(a.IsBuddy(Bob));
            Assert.True(b.IsBuddy(Alice));
            Assert.Equal(GPStatus.Online, a.Buddies[Bob].Status);
            Assert.Equal(1, b.BuddiesOnline());

            int statusChanges = 0;
            b.StatusChanged += delegate { statusChanges++; };
            // The location string is split: the part between the scheme and the final slash
            // becomes Location.Address, and the trailing "join" becomes LocationLink.Join.
            a.SetStatus(GPStatus.Playing, "in a match", "chess://10.0.0.5:6500/join");
            b.Think();
            Buddy alice = b.Buddies[Alice];
            Assert.Equal(GPStatus.Playing, alice.Status);
            Assert.Equal("10.0.0.5:6500", alice.Location.Address);
            Assert.Equal(LocationLink.Join, alice.Location.Link);
            Assert.Equal(1, b.BuddiesWithStatus(GPStatus.Playing));
            // One status update raises StatusChanged exactly once.
            Assert.Equal(1, statusChanges);
            // ReverseBuddies lists the profiles that have this player as a buddy, so Alice appears
            // here for Bob.
            Assert.Contains(b.ReverseBuddies(), p => p.ID == Alice);

            // Deleting on one side removes the friendship from both lists once the other side has
            // run Think.
            a.DeleteBuddy(Bob);
            b.Think();
            Assert.False(a.Buddies.Contains(Bob));
            Assert.False(b.Buddies.Contains(Alice));
        }

        /// <summary>
        /// A denied request leaves the asker's list; a blocked player's requests and messages never
        /// arrive.
        /// </summary>
        [Fact]
        public void DenyAndBlock()
        {
            Connection a = SignIn("alice", "alice-pass");
            Connection c = SignIn("carol", "carol-pass");
            int requests = 0, messages = 0;
            a.BuddyRequestReceived += delegate { requests++; };
            a.MessageReceived += delegate { messages++; };

            c.SendBuddyRequest(Alice, "hello");
            a.Think();
            // After the denial, Carol's Think removes the pending Alice from her list.
            a.DenyBuddyRequest(Carol);
            c.Think();
            Assert.False(c.Buddies.Contains(Alice));

            // Carol is ignored before her second request and her message. The requests count stays
            // at 1, which came from the first request, and no message arrives.
            a.IgnoreProfile(Carol);
            c.SendBuddyRequest(Alice, "again");
            c.SendMessage(Alice, "hey");
            a.Think();
            Assert.Equal(1, requests);
            Assert.Equal(0, messages);
        }

        [Fact]
        public void ChatMessageReachesTheBuddy()
        {
            Connection a = SignIn("alice", "alice-pass");
            Connection b = SignIn("bob", "bob-pass");
            Message received = null;
            b.MessageReceived += (s, e) => received = e.Message;

            // The text holds a tab, a newline and a percent sign, and it must arrive unchanged.
            Assert.True(a.SendMessage(Bob, "hello\tthere\n100%"));
            b.Think();

            Assert.Equal(Alice, received.From);
            Assert.Equal("hello\tthere\n100%", received.Text);
        }

        /// <summary>
        /// Search by part of a nick, email or name; an edited profile and its public mask reach other
        /// players; a shared buddy list can be fetched.
        /// </summary>
        [Fact]
        public void FindEditAndShareProfiles()
        {
            Connection a = SignIn("alice", "alice-pass");
            Connection b = SignIn("bob", "bob-pass");
            // A fragment that is neither Bob's nick nor his ID still finds him, so the search also
            // matches other profile fields.
            Assert.Contains(a.SearchProfiles("bak"), p => p.ID == Bob && p.UniqueNick == "bob");
            // A first name plus the start of a surname finds Carol's full name.
            Assert.Contains(a.SearchProfiles("Carol Co"), p => p.ID == Carol);

            Profile mine = a.ConnectedProfile;
            mine.FirstName = "Alicia";
            mine.BirthDay = 13;
            // SaveToServer sends the edited fields. The public mask is set separately through
            // SetInfoMask.
            mine.SaveToServer();
            a.SetInfoMask(GPPublicMask.buddyList | GPPublicMask.dateOfBirth);
            Profile seen = b.GetProfile(Alice);
            // The other player's copy shows the edits only after UpdateFromServer. FullName is the
            // first name followed by the last name.
            seen.UpdateFromServer();
            Assert.Equal("Alicia Archer", seen.FullName);
            Assert.Equal(13, seen.BirthDay);
            Assert.Equal(GPPublicMask.buddyList | GPPublicMask.dateOfBirth, seen.PublicMask);

            a.SendBuddyRequest(Carol, "");
            // Carol signs in only to accept, making her Alice's one buddy. Bob is not Alice's
            // buddy, so the fetched list holds only Carol.
            SignIn("carol", "carol-pass").AuthorizeBuddyRequest(Alice);
            OperationEventArgs done = null;
            b.ProfileBuddyListStateChanged += (s, e) => done = e;
            // The event has already fired when this call returns, since done is read with no
            // Think. The operation state is back to None afterwards.
            b.ProfileBuddyList(Alice);
            Assert.True(done.Operation.Completed && done.Operation.Succeeded);
            Assert.Equal(new[] { Carol }, ((OperationProfileBuddyList)done.Operation).ProfileIds);
            Assert.Equal(OperationState.None, b.ProfileBuddyListState);
        }

        [Fact]
        public void BuddySyncFindsContactsOnOtherMessengers()
        {
            Connection a = SignIn("alice", "alice-pass");
            BuddySyncManager sync = new BuddySyncManager(a);
            // Load fetches the contacts found on other messengers, in the order the assertions
            // below expect.
            sync.Load();
            Assert.Equal(2, sync.Items.Count);
            BuddySyncData bob = sync.Items[0];
            Assert.Equal(Bob, bob.ProfileID);
            Assert.Equal("AIM", bob.IMService);
            Assert.Equal("bob.baker", bob.IMName);
            Assert.Equal(Carol, sync.Items[1].ProfileID);

            bob.Processed = true;
            // Processed survives a Save followed by a Load, and only the item that was marked
            // keeps it.
            sync.Save();
            sync.Load();
            Assert.True(sync.Items[0].Processed);
            Assert.False(sync.Items[1].Processed);
        }

        /// <summary>
        /// Alice signs in through ApplicationState and Bob accepts her request: he shows in her online
        /// group and as a Person with his mode (his profile page has his hidden comrades' list done),
        /// and leaves both when she removes him.
        /// </summary>
        [Fact]
        public void SignedInStateFollowsBuddiesInGroupsAndPeople()
        {
            Connection bob = SignIn("bob", "bob-pass");
            // ApplicationState makes and owns its own Connection, which Dispose cleans up through
            // state.
            state = new ApplicationState(new ApplicationSetup());
            Assert.True(state.LogOn("alice", "alice-pass"));
            Assert.Equal(ReadyState.Ready, state.ReadyState);
            // The flattened BuddyList view has the GroupManager as its root while signed in.
            Assert.Same(state.GroupManager, state.BuddyList.Root);
            Message request = null;
            // UIEvents events are static, so the handler is removed in finally to keep it from
            // firing in later tests.
            UIEvents.ShowBuddyAuthorizationEventHandler show = (s, e) => request = e.Message;
            UIEvents.ShowBuddyAuthorization += show;
            try
            {
                bob.SendBuddyRequest(Alice, "play?");
                state.Think();
                Assert.Equal(Bob, request.From);
            }
            finally
            {
                UIEvents.ShowBuddyAuthorization -= show;
            }

            // The online group, the Person and the profile data all reflect the new buddy with no
            // further Think.
            state.Connection.AuthorizeBuddyRequest(Bob);
            Group online = Filter(BuddyFilterGroup.BuddyGroupType.Online);
            Item bobItem = online.Find(Bob, typeof(BuddyItem));
            Assert.Equal("bob", bobItem.Name);
            Assert.Contains(bobItem, state.BuddyList);
            Person person = state.PeopleManager.GetPerson(Bob);
            Assert.True(person.IsBuddy);
            Assert.Equal(OnlineMode.Online, person.OnlineMode);
            Comrade.MetaData.ProfileData data = state.ProfileDataManager.GetProfileData(Bob, true);
            Assert.Equal(1, data.BuddyCount);
            // LastTimeOnline is compared by date only, so the check holds at any time of day.
            Assert.Equal(DateTime.Today, data.LastTimeOnline.Date);
            Comrade.UI.WPF.Controls.ProfileInfo info = new Comrade.UI.WPF.Controls.ProfileInfo();
            List<bool> downloaded = new List<bool>();
            // Records every value of BuddiesDownloaded the control announces, to show it is
            // announced once and as true.
            info.PropertyChanged += (s, e) => { if (e.PropertyName == "BuddiesDownloaded") downloaded.Add(info.BuddiesDownloaded); };
            info.Person = person; // Bob's public mask hides his comrades: there is nothing to fetch
            Assert.Equal(new[] { true }, downloaded);

            bob.Think();
            bob.SetStatus(GPStatus.Away, "out", "");
            state.Think();
            Assert.Equal(OnlineMode.Away, person.OnlineMode);
            // Setting Playing on the state sends GPStatus.Playing, which Bob sees after his Think.
            state.SetOnlineMode(OnlineMode.Playing);
            bob.Think();
            Assert.Equal(OnlineMode.Playing, state.GetOnlineMode());
            Assert.Equal(GPStatus.Playing, bob.Buddies[Alice].Status);

            // Deleting the buddy removes his group row and clears the Person's buddy link at once.
            state.Connection.DeleteBuddy(Bob);
            Assert.Null(online.Find(Bob, typeof(BuddyItem)));
            Assert.False(person.IsBuddy);
            Assert.Null(person.Buddy);
        }

        /// <summary>
        /// A message opens the session of its sender, owned by the receiver, which later calls reuse;
        /// the session's messages become its history when it closes.
        /// </summary>
        [Fact]
        public void ChatSessionReceivesSendsAndKeepsHistory()
        {
            Connection bob = SignIn("bob", "bob-pass");
            state = new ApplicationState(new ApplicationSetup());
            state.LogOn("alice", "alice-pass");
            IChatSession shown = null;
            UIEvents.ShowBuddyChatEventHandler show = (s, e) => shown = e.ChatSession;
            UIEvents.ShowBuddyChat += show;
            try
            {
                bob.SendMessage(Alice, "hello alice");
                // state.Think turns the incoming message into a new session and raises
                // ShowBuddyChat with it.
                state.Think();
            }
            finally
            {
                UIEvents.ShowBuddyChat -= show;
            }
            Assert.Equal(Alice, shown.OwnerID);
            Assert.Equal(Bob, shown.PrimaryID);
            Assert.Equal("bob", shown.Title);
            Assert.Equal(Bob, shown.Messages.Single().From);
            // CreateGpSession returns the existing open session for Bob instead of making a second
            // one.
            Assert.Same(shown, state.CreateGpSession(Bob));

            Message received = null;
            bob.MessageReceived += (s, e) => received = e.Message;
            Assert.True(shown.SendMessage("hello bob"));
            bob.Think();
            Assert.Equal(Alice, received.From);

            // Closing a session turns its messages into history. The next GetGpSession gives a new
            // session whose History holds both messages in sending order.
            state.ChatSessionManager.CloseChatSession(shown);
            IChatSession again = state.ChatSessionManager.GetGpSession(Alice, Bob);
            Assert.NotSame(shown, again);
            Assert.Equal(new[] { "hello alice", "hello bob" }, again.History.Select(m => m.Text));
            // PurgeHistory clears the stored history, so the session opened after this close
            // starts with none.
            again.PurgeHistory();
            state.ChatSessionManager.CloseChatSession(again);
            Assert.Empty(state.ChatSessionManager.GetGpSession(Alice, Bob).History);
        }

        /// <summary>
        /// A user group with a buddy, and which groups are expanded, are still there at the next
        /// sign-in.
        /// </summary>
        [Fact]
        public void UserGroupsStayBetweenSignIns()
        {
            state = new ApplicationState(new ApplicationSetup());
            state.LogOn("alice", "alice-pass");
            UserBuddyGroup team = new UserBuddyGroup();
            team.Name = "Team";
            // The group is placed in its parent before Init, and the buddy likewise before its own
            // Init.
            state.GroupManager.Items.Insert(0, team);
            team.Init();
            BuddyItem bob = new BuddyItem();
            bob.ID = Bob;
            team.Items.Add(bob);
            bob.Init();
            // Inserting at index 0 puts the group and its buddy at the top of the flattened list.
            Assert.Equal(new Item[] { team, bob }, state.BuddyList.Take(2));
            // The collapsed state of a filter group is also kept and checked after signing in
            // again.
            Filter(BuddyFilterGroup.BuddyGroupType.Online).Expanded = false;

            // LogOff clears the list root, and LogOn loads the saved groups back.
            state.LogOff();
            Assert.Null(state.BuddyList.Root);
            state.LogOn("alice", "alice-pass");

            Group kept = (Group)state.GroupManager.Items[0];
            Assert.IsType<UserBuddyGroup>(kept);
            Assert.Equal("Team", kept.Name);
            Assert.Equal("bob", kept.Items.Single().Name);
            Assert.False(Filter(BuddyFilterGroup.BuddyGroupType.Online).Expanded);
        }

        /// <summary>
        /// "Show Offline Comrades" shows the Offline group, with Bob who signed out, and hides it again; the next
        /// sign-in shows it as the options kept it.
        /// </summary>
        [Fact]
        public void OfflineGroupFollowsCollectOfflineBuddies()
        {
            Connection bob = SignIn("bob", "bob-pass");
            state = new ApplicationState(new ApplicationSetup());
            state.LogOn("alice", "alice-pass");
            bob.SendBuddyRequest(Alice, "");
            state.Connection.AuthorizeBuddyRequest(Bob);
            // After Bob signs out, state.Think moves him into the Offline filter group.
            bob.Disconnect();
            state.Think();
            Group offline = Filter(BuddyFilterGroup.BuddyGroupType.Offline);
            // The group is expanded so that only the option, not a collapse, decides whether its
            // rows show.
            offline.Expanded = true;
            Item bobItem = offline.Find(Bob, typeof(BuddyItem));
            Assert.DoesNotContain(offline, state.BuddyList);
            Assert.DoesNotContain(bobItem, state.BuddyList);

            // Changing the option updates the flattened list at once, in both directions.
            state.ProfileOptions.CollectOfflineBuddies = true;
            Assert.Contains(offline, state.BuddyList);
            Assert.Contains(bobItem, state.BuddyList);
            state.ProfileOptions.CollectOfflineBuddies = false;
            Assert.DoesNotContain(offline, state.BuddyList);
            Assert.DoesNotContain(bobItem, state.BuddyList);

            // The option is left on before LogOff, so the saved options show the Offline group at
            // the next sign-in.
            state.ProfileOptions.CollectOfflineBuddies = true;
            state.LogOff();
            state.LogOn("alice", "alice-pass");
            Assert.Contains(Filter(BuddyFilterGroup.BuddyGroupType.Offline), state.BuddyList);
        }

        /// <summary>
        /// The flattened list drops only the rows of a nested group that is collapsed or removed, the rows after it
        /// staying, and drops all rows when the root's items are cleared.
        /// </summary>
        [Fact]
        public void FlatListDropsTheRowsOfANestedGroupOnlyAndAllOfAClearedRoot()
        {
            // Builds root → outer(a, inner(b)), next(c). The flat list is in pre-order: each
            // group's row, then its items' rows.
            Group root = new Group(), outer = new Group(), inner = new Group(), next = new Group();
            Item a = new Item(), b = new Item(), c = new Item();
            inner.Items.Add(b);
            outer.Items.Add(a);
            outer.Items.Add(inner);
            next.Items.Add(c);
            root.Items.Add(outer);
            root.Items.Add(next);
            GroupManagement.FlatList list = new GroupManagement.FlatList { Root = root };
            Assert.Equal(new Item[] { outer, a, inner, b, next, c }, list);

            // A collapsed group keeps its own row and loses only its items' rows.
            inner.Expanded = false;
            Assert.Equal(new Item[] { outer, a, inner, next, c }, list);
            // Inner is expanded again first, so the next assertion shows that removal alone drops
            // both of its rows.
            inner.Expanded = true;
            outer.Items.Remove(inner);
            Assert.Equal(new Item[] { outer, a, next, c }, list);
            root.Items.Clear();
            Assert.Empty(list);
        }

        private Group Filter(BuddyFilterGroup.BuddyGroupType type)
        {
            // Single throws unless exactly one filter group of that type exists.
            return state.GroupManager.Items.OfType<BuddyFilterGroup>().Single(g => g.GroupType == type);
        }
    }
}
