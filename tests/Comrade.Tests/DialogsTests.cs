using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BelbeTia.Core;
using BelbeTia.Downloader;
using BelbeTia.GOA;
using BelbeTia.Presence;
using BelbeTia.Services;
using Microsoft.Win32;
using Xunit;
using Record = BelbeTia.Downloader.Record;

namespace Comrade.Tests
{
    /// <summary>
    /// The WinForms dialogs as ApplicationState opens them: each is driven through its own controls while its
    /// modal loop runs, and what OK stores is read where the program reads it.
    /// </summary>
    [Collection("StandIn")]
    public class DialogsTests : IDisposable
    {
        private const int Alice = 1001, Carol = 1003;
        private readonly string dataRoot = Path.Combine(Path.GetTempPath(), "comrade-dialogs-" + Guid.NewGuid().ToString("N"));
        private readonly ApplicationState state;
        /// <summary>
        /// Opened only by the tests that need a second user, and null otherwise, which Dispose
        /// allows for.
        /// </summary>
        private Connection bob, carol;

        public DialogsTests()
        {
            // Set before the state is built, so this instance's saves land in its own folder.
            Information.DataRoot = dataRoot;
            Directory.CreateDirectory(dataRoot);
            state = new ApplicationState(new ApplicationSetup());
            // Every test starts signed in, so Connection and ProfileOptions exist when its dialog
            // opens.
            Assert.True(state.LogOn("alice", "alice-pass"));
        }

        public void Dispose()
        {
            state.LogOff();
            foreach (Connection c in new[] { bob, carol })
            {
                if (c != null)
                    c.Disconnect();
            }
            Directory.Delete(dataRoot, true);
        }

        /// <summary>
        /// Calls <paramref name="show"/>, which opens a modal <typeparamref name="T"/>, and runs
        /// <paramref name="act"/> on that form from a timer of its modal loop; a form left open is closed.
        /// </summary>
        private static void Drive<T>(Action show, Action<T> act) where T : Form
        {
            Exception failure = null;
            bool driven = false;
            // A Forms timer ticks on this thread, so it fires inside the modal loop that show
            // starts, and show blocks in that loop until the form closes.
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                timer.Tick += delegate
                {
                    // Only a visible form counts; until the dialog is shown, the tick returns and
                    // waits for the next one.
                    T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                    if (form == null)
                        return;
                    // Stopped first so that act runs once, even if the form is still open at the
                    // next tick.
                    timer.Stop();
                    driven = true;
                    // A failure is kept so that the form can still be closed and show can return;
                    // it is thrown afterwards, with the original as the inner exception.
                    try { act(form); }
                    catch (Exception ex) { failure = ex; }
                    // None means act left the form open, for instance after an OK the form
                    // refused; closing it ends the modal loop.
                    if (form.DialogResult == DialogResult.None)
                        form.Close();
                };
                timer.Start();
                show();
            }
            if (failure != null)
                throw new Exception(failure.Message, failure);
            // False when the form never appeared, which happens when show returned without opening
            // it.
            Assert.True(driven);
        }

        private static TC Find<TC>(Control form, string name) where TC : Control
        {
            // Searches nested controls too; Single fails unless exactly one control has the name.
            return (TC)form.Controls.Find(name, true).Single();
        }

        [Fact]
        public void OptionsOpenOnThePageAskedForOkAppliesAndSavesCancelChangesNothing()
        {
            string folder = Path.Combine(dataRoot, "downloads");
            // Kept so the user's setting is put back whatever the test changed.
            bool onTop = Options.Instance.AlwaysOnTop;
            try
            {
                // Opens on the Downloads page. OK must apply the toggled AlwaysOnTop, the skin and
                // the download folder at once, and write the folder to the profile's options.xml.
                Drive<OptionsForm>(() => state.ShowOptionsForm(OptionsPage.Downloads), form =>
                {
                    Assert.Equal("Downloads", form.Controls.OfType<TabControl>().Single().SelectedTab.Text);
                    Find<TextBox>(form, "pathTextBox").Text = folder;
                    Find<CheckBox>(form, "alwaysOnTopCheckBox").Checked = !onTop;
                    Find<TextBox>(form, "skinTextBox").Text = "Night";
                    form.AcceptButton.PerformClick();
                });
                Assert.Equal(!onTop, Options.Instance.AlwaysOnTop);
                Assert.Equal("Night", Options.Instance.Skin);
                Assert.Equal(folder, Record.DefaultDirectory);
                // Loading the file itself proves that OK saved to disk and not only to memory.
                Assert.Equal(folder, ProfileOptions.Load(Path.Combine(state.Connection.ConnectedProfile.DataRoot, "options.xml")).DownloadFolder);

                Drive<OptionsForm>(() => state.ShowOptionsForm(OptionsPage.General), form =>
                {
                    Assert.Equal("General", form.Controls.OfType<TabControl>().Single().SelectedTab.Text);
                    Find<TextBox>(form, "skinTextBox").Text = "Day";
                    Find<TextBox>(form, "pathTextBox").Text = dataRoot;
                    // Cancel after editing the skin and the folder must leave both as the first OK
                    // set them.
                    form.CancelButton.PerformClick();
                });
                Assert.Equal("Night", Options.Instance.Skin);
                Assert.Equal(folder, state.ProfileOptions.DownloadFolder);
            }
            finally
            {
                Options.Instance.AlwaysOnTop = onTop;
            }
        }

        [Fact]
        public void TheProfileIsSavedToThePresenceServerButNotWithAnEmptyNick()
        {
            Profile me = state.Connection.ConnectedProfile;
            string nick = me.NickName, first = me.FirstName;
            // A nick of only a space is refused: OK leaves the form open with DialogResult None,
            // and the first name is not yet copied to the profile.
            Drive<EditProfileForm>(state.ShowEditProfileForm, form =>
            {
                Assert.Equal(nick, Find<TextBox>(form, "nickTextBox").Text);
                Find<TextBox>(form, "nickTextBox").Text = " ";
                Find<TextBox>(form, "firstNameTextBox").Text = "Alexandra";
                form.AcceptButton.PerformClick();
                Assert.Equal(DialogResult.None, form.DialogResult);
                Assert.Equal(first, me.FirstName);

                // With a nick given and the zip code made public, OK closes the form.
                Find<TextBox>(form, "nickTextBox").Text = "Ace";
                CheckedListBox mask = Find<CheckedListBox>(form, "maskList");
                mask.SetItemChecked(mask.Items.IndexOf(GPPublicMask.zipCode), true);
                form.AcceptButton.PerformClick();
                Assert.Equal(DialogResult.OK, form.DialogResult);
            });
            // A second user's view of alice comes from the presence server, so what it sees was
            // saved there; the birth year, which is not on the form, keeps its stored value.
            bob = new Connection();
            Assert.True(bob.Connect("bob", "bob-pass"));
            Profile seen = bob.GetProfile(Alice);
            Assert.Equal("Ace", seen.NickName);
            Assert.Equal("Alexandra", seen.FirstName);
            Assert.Equal(1990, seen.BirthYear);
            Assert.True((seen.PublicMask & GPPublicMask.zipCode) != 0);

            // Puts the nick and the first name back on the server for the other tests; the zip
            // code bit stays as set.
            me.NickName = nick;
            me.FirstName = first;
            me.SaveToServer();
        }

        /// <summary>
        /// Carol, whom the presence tests' alice already blocks, so that no other test loses a comrade. She
        /// leaves alice's own group too, also at the next sign-in.
        /// </summary>
        [Fact]
        public void AComradeIsListedAsHavingMeThenRemovedAndBlocked()
        {
            carol = new Connection();
            Assert.True(carol.Connect("carol", "carol-pass"));
            // The request, the authorization and Think make carol a comrade on both sides.
            state.Connection.SendBuddyRequest(Carol, "hi");
            carol.AuthorizeBuddyRequest(Alice);
            state.Connection.Think();
            Assert.True(state.Connection.IsBuddy(Carol));
            UserBuddyGroup squad = new UserBuddyGroup();
            squad.Name = "Squad";
            // A user group at index 0 holding carol, to check that removing her also empties the
            // group, both now and after the next sign-in.
            state.GroupManager.Items.Insert(0, squad);
            squad.Items.Add(new BuddyItem(state.Connection.GetProfile(Carol)));

            Drive<ReverseBuddiesForm>(state.ShowReverseBuddiesForm, form =>
                Assert.Contains("carol (Carol Cook)", Find<ListBox>(form, "profileList").Items.Cast<string>()));

            // The true argument opens the form with blocking checked; OK then removes and blocks
            // carol.
            Drive<RemoveIgnoreForm>(() => state.ShowRemoveIgnoreForm(Carol, true), form =>
            {
                Assert.True(Find<CheckBox>(form, "blockCheckBox").Checked);
                form.AcceptButton.PerformClick();
            });
            // Both sides must Think before either one sees the comradeship gone.
            carol.Think();
            state.Connection.Think();
            Assert.False(state.Connection.IsBuddy(Carol));
            Assert.False(carol.IsBuddy(Alice));
            state.LogOff();
            Assert.True(state.LogOn("alice", "alice-pass"));
            // Exactly one user group remains, the one made here, and it is empty after the sign-in
            // reloads the groups.
            Assert.Empty(state.GroupManager.Items.OfType<UserBuddyGroup>().Single().Items);
            int requests = 0;
            state.Connection.BuddyRequestReceived += (s, e) => requests++;
            // A blocked user's request never raises BuddyRequestReceived.
            carol.SendBuddyRequest(Alice, "again");
            state.Connection.Think();
            Assert.Equal(0, requests);
            Drive<ReverseBuddiesForm>(state.ShowReverseBuddiesForm, form =>
                Assert.DoesNotContain("carol (Carol Cook)", Find<ListBox>(form, "profileList").Items.Cast<string>()));
            // carol also removes alice, so her side ends with no comradeship.
            carol.DeleteBuddy(Alice);
        }

        [Fact]
        public void AboutShowsTheNameAndVersion()
        {
            // The label joins the program's name with the version of the assembly that holds
            // ApplicationState.
            Drive<AboutForm>(state.ShowAbout, form =>
                Assert.Equal("Comrade version " + typeof(ApplicationState).Assembly.GetName().Version, Find<Label>(form, "nameLabel").Text));
        }

        /// <summary>
        /// Detection lists a game installed since the program started; the wizard lists it too and sets the
        /// download folder.
        /// </summary>
        [Fact]
        public void DetectionAndTheWizardListTheGamesFoundAndTheWizardSetsTheFolder()
        {
            const string key = @"HKEY_LOCAL_MACHINE\SOFTWARE\id\Quake III Arena";
            string game = Path.Combine(dataRoot, "quake3");
            Directory.CreateDirectory(game);
            // An empty file stands for the game's program. As the first detection shows, the
            // folder alone is not found until the registry names it.
            File.WriteAllText(Path.Combine(game, "quake3.exe"), "");
            Drive<DetectForm>(state.ShowDetectForm, form => Assert.DoesNotContain("Quake III Arena", Find<ListBox>(form, "gameList").Items.Cast<string>()));
            // Set after the program started, so detection must read the registry again when the
            // form opens.
            Registry.SetValue(key, "INSTALLPATH", game);
            try
            {
                Drive<DetectForm>(state.ShowDetectForm, form => Assert.Contains("Quake III Arena", Find<ListBox>(form, "gameList").Items.Cast<string>()));
                Drive<FirstRunWizard>(() => state.ShowFirstRunWizard(true), form =>
                {
                    Assert.Contains("Quake III Arena", Find<ListBox>(form, "gameList").Items.Cast<string>());
                    // The wizard's path becomes ProfileOptions.DownloadFolder once OK is pressed.
                    Find<TextBox>(form, "pathTextBox").Text = game;
                    form.AcceptButton.PerformClick();
                });
                Assert.Equal(game, state.ProfileOptions.DownloadFolder);
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\id\Quake III Arena", false);
                // Refresh runs after the key is gone, so the services are read again without the
                // game.
                state.ServiceManager.Refresh();
            }
        }

        /// <summary>
        /// A game's options reach ProfileOptions only with OK, for each game edited; the account is linked only
        /// with the right password, and a refused link keeps the dialog open, where Cancel keeps nothing.
        /// </summary>
        [Fact]
        public void GameOptionsKeepTheEditsOfEachGameOnlyWithOkAndLinkTheAccount()
        {
            Service bf2 = state.ServiceManager.GetFromScope("bf2"), quake3 = state.ServiceManager.GetFromScope("quake3");
            Drive<GameOptionsForm>(() => state.ShowAccountLinkForm(bf2), form =>
            {
                // Auto-patch starts checked for bf2, which is not linked yet.
                Assert.True(Find<CheckBox>(form, "autoPatchCheckBox").Checked);
                Assert.Equal("Account link: NotLinked", Find<Label>(form, "linkLabel").Text);
                Find<CheckBox>(form, "autoPatchCheckBox").Checked = false;
                Find<TextBox>(form, "gameIdTextBox").Text = "alice_a";
                Find<TextBox>(form, "passwordTextBox").Text = "wrong";
                // A wrong password keeps the form open, and Cancel then discards the unchecked
                // auto-patch.
                form.AcceptButton.PerformClick();
                Assert.Equal(DialogResult.None, form.DialogResult);
                form.CancelButton.PerformClick();
            });
            Assert.True(state.ProfileOptions.ServiceOptions[bf2].AutoPatch);

            Drive<GameOptionsForm>(() => state.ShowAccountLinkForm(bf2), form =>
            {
                // The combo switches the game being edited; each game's edits survive the switch,
                // and OK stores both.
                ComboBox games = form.Controls.OfType<ComboBox>().Single();
                Find<CheckBox>(form, "autoPatchCheckBox").Checked = false;
                games.SelectedItem = quake3;
                Find<CheckBox>(form, "autoPatchCheckBox").Checked = false;
                games.SelectedItem = bf2;
                Assert.False(Find<CheckBox>(form, "autoPatchCheckBox").Checked);
                Find<TextBox>(form, "gameIdTextBox").Text = "alice_a";
                Find<TextBox>(form, "passwordTextBox").Text = "gold";
                form.AcceptButton.PerformClick();
                Assert.Equal(DialogResult.OK, form.DialogResult);
            });
            Assert.False(state.ProfileOptions.ServiceOptions[bf2].AutoPatch);
            Assert.False(state.ProfileOptions.ServiceOptions[quake3].AutoPatch);
            // The link, made with the right password, is kept where a new manager finds it.
            Assert.Equal(AccountLinkManager.LinkStatus.Linked, new AccountLinkManager().GetLinkStatus(Alice, bf2.PartnerID));
        }
    }
}
