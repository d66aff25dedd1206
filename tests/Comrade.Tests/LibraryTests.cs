using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml;
using BelbeTia.Core;
using BelbeTia.Core.Threading;
using BelbeTia.Downloader;
using BelbeTia.Services;
using Comrade.DigitalLibrary;
using Comrade.Reactions;
using Comrade.RetailProducts;
using Comrade.UI.WPF.Controls;
using ComradeServer;
using Microsoft.Win32;
using Xunit;
using Record = BelbeTia.Downloader.Record;

namespace Comrade.Tests
{
    /// <summary>
    /// The owned games with their keys (002 RetailProducts) and the digital library (002 DigitalLibrary): listing,
    /// downloading, the licence, installing and patches, against the stand-in's store, file service and patch list.
    /// The games' installers and patch are shell scripts that the file service serves.
    /// </summary>
    [Collection("StandIn")]
    public class LibraryTests : IDisposable
    {
        private const string Quake3Key = @"HKEY_LOCAL_MACHINE\SOFTWARE\id\Quake III Arena";
        private const string Bf2Key = @"HKEY_LOCAL_MACHINE\SOFTWARE\Electronic Arts\EA Games\Battlefield 2";
        private readonly StandInFixture standIn;
        private readonly string folder = Path.Combine(Path.GetTempPath(), "comrade-library-" + Guid.NewGuid().ToString("N"));
        private ApplicationState state;
        private HiddenForm synchronizer;
        private Queue queue;

        public LibraryTests(StandInFixture standIn)
        {
            this.standIn = standIn;
            Directory.CreateDirectory(folder);
            Information.DataRoot = folder;
            Record.DefaultDirectory = Path.Combine(folder, "downloads");
            Registry.SetValue(Quake3Key, "INSTALLPATH", Path.Combine(folder, "Quake III"));
            Registry.SetValue(Bf2Key, "InstallDir", Path.Combine(folder, "Battlefield 2"));
        }

        public void Dispose()
        {
            if (state != null)
            {
                state.DigitalLibraryManager.Close();
                state.ServiceCollections.Close();
                Queue.Instance.RemoveAll();
                state.LogOff();
                synchronizer.Dispose();
            }
            Registry.CurrentUser.DeleteSubKeyTree(Queue.KeySoftware + @"\Subscription", false);
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\id\Quake III Arena", false);
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Electronic Arts\EA Games\Battlefield 2", false);
            Directory.Delete(folder, true);
        }

        private static ProductManager.OwnedProductsEventArgs Owned(string ticket)
        {
            ProductManager manager = new ProductManager();
            ProductManager.OwnedProductsEventArgs result = null;
            ManualResetEvent done = new ManualResetEvent(false);
            manager.GetOwnedProductsCompleted += (s, e) => { result = e; done.Set(); };
            manager.GetOwnedProductsAsync(ticket);
            Assert.True(done.WaitOne(10000));
            return result;
        }

        /// <summary>
        /// Alice signs in, which makes the program ready; her downloads are the queue's, and the web calls and the
        /// installers' ends come to the test's thread, as the program's come to its UI thread.
        /// </summary>
        private void SignIn()
        {
            UIThread.Install();
            synchronizer = new HiddenForm("ComradeSynchronizer");
            state = new ApplicationState(new ApplicationSetup { SynchronizingObject = synchronizer });
            Assert.True(state.LogOn("alice", "alice-pass"));
            Queue.UserId = state.Connection.ConnectedUserID;
            // The queue is registered only weakly: the program holds it from ApplicationState.Start on.
            queue = Queue.Instance;
            queue.RemoveAll();
            Pump(() => state.ServiceManager.IsPatchInfoLoaded);
            state.ServiceCollections.Initialize();
        }

        private static T Wait<T>(Func<T> found) where T : class
        {
            for (int i = 0; i < 1000 && found() == null; i++)
            {
                System.Windows.Forms.Application.DoEvents();
                Queue.Think(DateTime.Now);
                Thread.Sleep(10);
            }
            Assert.NotNull(found());
            return found();
        }

        private static void Pump(Func<bool> done)
        {
            Wait(() => done() ? string.Empty : null);
        }

        /// <summary>
        /// The downloaded installer runs as Windows runs an .exe.
        /// </summary>
        private static void MakeRunnable(Record record)
        {
            Process.Start(new ProcessStartInfo("chmod", "+x \"" + record.GetRunFilePath() + "\"") { UseShellExecute = false }).WaitForExit();
        }

        [Fact]
        public void OwnedGamesComeWithTheirInformationAndKeysInOneRoundPerSource()
        {
            string ticket = Guid.NewGuid().ToString("N");
            ProductManager.OwnedProductsEventArgs none = Owned(ticket);
            Assert.False(none.Error);
            Assert.Empty(none.OwnedProducts);

            ProductService.Own(standIn.Server, ticket, 201, "CD Key", "AB12-CD34");
            ProductService.Own(standIn.Server, ticket, 203, null, null);
            ProductService.Own(standIn.Server, ticket, 301, "Map Key", "MAPS-0001");
            ProductManager.OwnedProductsEventArgs owned = Owned(ticket);

            Assert.False(owned.Error);
            Assert.Equal(new[] { 201, 203 }, owned.OwnedProducts.Select(p => p.ProductID));
            Product game = owned.OwnedProducts[0];
            Assert.True(game.Owned);
            Assert.Equal(Product.ProductTypes.Game, game.Type);
            Assert.Equal(1001, game.FileID);
            Assert.Equal("The arena shooter, to download.", game.Description);
            ProductKey key = Assert.Single(game.ProductKeys);
            Assert.Equal("CD Key", key.Title);
            Assert.Equal("AB12-CD34", key.Key);
            Assert.Equal("The strategy game, from the second source.", owned.OwnedProducts[1].Description);
            Assert.Null(owned.OwnedProducts[1].ProductKeys);
            Assert.Empty(Owned(Guid.NewGuid().ToString("N")).OwnedProducts);
        }

        /// <summary>
        /// The catalogue's products come in the order asked for, without an id the store has no information for.
        /// </summary>
        [Fact]
        public void CatalogueListsTheRequestedProductsItKnows()
        {
            UIThread.Install();
            ProductManager manager = new ProductManager();
            ProductManager.ProductsEventArgs result = null;
            manager.GetProductsCompleted += (s, e) => result = e;
            manager.GetProductsAsync(new List<int> { 202, 999, 201 }, null);
            Pump(() => result != null);
            Assert.False(result.Error);
            Assert.Equal(new[] { 202, 201 }, result.Products.Select(p => p.ProductID));
            Assert.False(manager.IsBusy);
        }

        /// <summary>
        /// The store's feed that the Find Games setting names (on the store channel FindGamesControl adds) parses into
        /// the items its XPath selects, each with the title, description and link that RssListControl shows and opens.
        /// </summary>
        [Fact]
        public void FindGamesFeedOfTheSettingListsThePromotedGames()
        {
            XmlDocument feed = new XmlDocument();
            using (WebClient client = new WebClient())
                feed.LoadXml(client.DownloadString(ConfigurationManager.AppSettings["FindGames.Feed"] + "&ch=103"));

            XmlElement[] games = feed.SelectNodes(FindGamesControl.FeedItemsXPath).Cast<XmlElement>().ToArray();
            Assert.Equal(new[] { "Quake III", "Battlefield 2", "Civilization IV" }, games.Select(g => g["title"].InnerText));
            Assert.Equal("Arena shooter. $9.99", games[0]["description"].InnerText);
            Assert.All(games, g => Assert.Equal(Uri.UriSchemeHttp, new Uri(g["link"].InnerText).Scheme));
        }

        /// <summary>
        /// The game Alice owns is in her library with its key; installing it downloads it, asks for its licence, then
        /// runs its installer with the item's command line: the install folder and the key.
        /// </summary>
        [Fact]
        public void OwnedGameIsListedWithItsKeyDownloadedLicensedAndInstalled()
        {
            SignIn();
            ProductService.Own(standIn.Server, state.Connection.GetLoginTicket(), 201, "CD Key", "AB12-CD34 EF56");
            state.ProfileOptions.GameInstallFolder = folder;
            DigitalLibraryManager library = state.DigitalLibraryManager;
            library.Initialize();

            DigitalItem game = Wait(() => library.Items.FirstOrDefault(i => i.Product != null));
            Service quake3 = state.ServiceManager.GetFromScope("quake3");
            Assert.Same(quake3, game.ServiceItem.Service);
            Assert.Equal("Quake III", game.Name);
            Assert.Equal("The arena shooter, to download.", game.Product.Description);
            Assert.Equal("AB12-CD34 EF56", Assert.Single(game.Product.ProductKeys).Key);
            // Owned with no download, it is listed in My Games (IsGame); its download is in My Files until installed.
            Assert.True(game.IsGame);
            Assert.True(game.CanInstall());

            game.Install();
            Assert.Equal(1001, game.Record.FileID);
            Assert.False(game.IsGame);
            Pump(() => game.Record.State == Record.DownloadState.dsPendingEULA);
            UIEvents.ShowUIEventArgs shown = null;
            string failed = null;
            UIEvents.ShowUIEventHandler show = (s, e) => shown = e;
            UIEvents.InstallFailedEvent fail = (s, e) => failed = e.Title;
            UIEvents.ShowUI += show;
            UIEvents.InstallFailed += fail;
            try
            {
                game.Install();
                Assert.Equal(UIEvents.UIScreen.ShowGameEULA, shown.UIScreen);
                Assert.Same(game, shown.DataContext);
                game.Record.AcceptEULA();
                Pump(() => game.Record.State == Record.DownloadState.dsFinished);

                MakeRunnable(game.Record);
                game.Install();
                Pump(() => game.InstallState == DigitalItem.InstallStateEnum.Idle);
            }
            finally
            {
                UIEvents.ShowUI -= show;
                UIEvents.InstallFailed -= fail;
            }
            Assert.Null(failed);
            string installed = Path.Combine(folder, "Quake III");
            Assert.Equal(installed + " AB12CD34EF56", File.ReadAllText(Path.Combine(installed, "setup-args.txt")).Trim());
            Assert.True(quake3.Installed);
            Assert.Null(library.InstallingItem);
            Assert.True(game.IsGame);
            Assert.False(game.CanInstall());
        }

        /// <summary>
        /// An owned game that waits for its turn to install while another installer runs no longer waits once its
        /// download is removed: the running install ends, and the game can be downloaded again.
        /// </summary>
        [Fact]
        public void OwnedGameWhoseDownloadIsRemovedWhileWaitingToInstallCanBeInstalledAgain()
        {
            SignIn();
            ProductService.Own(standIn.Server, state.Connection.GetLoginTicket(), 201, "CD Key", "AB12-CD34");
            state.ProfileOptions.GameInstallFolder = folder;
            DigitalLibraryManager library = state.DigitalLibraryManager;
            library.Initialize();
            DigitalItem quake3 = Wait(() => library.Items.FirstOrDefault(i => i.Product != null));
            quake3.Install();
            state.StartDownload(1004);
            DigitalItem bf2 = Wait(() => library.Find(1004));
            foreach (DigitalItem game in new[] { quake3, bf2 })
            {
                Pump(() => game.Record.State == Record.DownloadState.dsPendingEULA);
                game.Record.AcceptEULA();
                Pump(() => game.Record.State == Record.DownloadState.dsFinished);
                MakeRunnable(game.Record);
            }

            bf2.Install();
            quake3.Install();
            Assert.Equal(DigitalItem.InstallStateEnum.WaitingToInstall, quake3.InstallState);
            ApplicationState.RemoveDownload(1001);
            Assert.Null(quake3.Record);
            Pump(() => library.InstallingItem == null);
            Assert.Equal(DigitalItem.InstallStateEnum.Idle, quake3.InstallState);
            Assert.True(quake3.CanInstall());
        }

        /// <summary>
        /// The main window sorts the installed games by the properties its sort names, the newest or most played first;
        /// they give the order of the games list's sorters.
        /// </summary>
        [Fact]
        public void GamesSortByLastAndMostPlayedInBothViews()
        {
            foreach (string game in new[] { Path.Combine(folder, "Quake III", "quake3.exe"), Path.Combine(folder, "Battlefield 2", "BF2.exe") })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(game));
                File.WriteAllText(game, string.Empty);
            }
            SignIn();
            state.DigitalLibraryManager.Initialize();
            DigitalItem quake3 = state.DigitalLibraryManager.Find(state.ServiceManager.GetFromScope("quake3"));
            DigitalItem bf2 = state.DigitalLibraryManager.Find(state.ServiceManager.GetFromScope("bf2"));
            // Battlefield 2 was played an hour ago for two hours, Quake III now for five minutes.
            SmartMatch.ServerRecord wake = SmartMatch.ProfileServers.Get(bf2.ServiceItem.Service).AddRecent("Wake Island", "192.0.2.30:16567");
            wake.LastPlayed = wake.LastPlayed.AddHours(-1);
            wake.TotalPlayTime = TimeSpan.FromHours(2);
            SmartMatch.ProfileServers.Get(quake3.ServiceItem.Service).AddRecent("Frag Hall", "192.0.2.11:27960").TotalPlayTime = TimeSpan.FromMinutes(5);
            DigitalItem[] games = { bf2, quake3 };

            Assert.Equal(new[] { quake3, bf2 }, SortedBy(games, "LastPlayed"));
            Assert.Equal(SortedBy(games, "LastPlayed"), games.OrderBy(g => g, Comparer(new DigitalItem.LastPlayedSorter())));
            Assert.Equal(new[] { bf2, quake3 }, SortedBy(games, "PlayDuration"));
            Assert.Equal(SortedBy(games, "PlayDuration"), games.OrderBy(g => g, Comparer(new DigitalItem.PlayDurationSorter())));
        }

        /// <summary>
        /// As MainWindow.sortGames sorts its view: by the named property, descending.
        /// </summary>
        private static DigitalItem[] SortedBy(DigitalItem[] games, string property)
        {
            PropertyDescriptor descriptor = TypeDescriptor.GetProperties(typeof(DigitalItem))[property];
            Assert.NotNull(descriptor);
            return games.OrderByDescending(g => descriptor.GetValue(g)).ToArray();
        }

        private static IComparer<DigitalItem> Comparer(System.Collections.IComparer sorter)
        {
            return Comparer<DigitalItem>.Create((x, y) => sorter.Compare(x, y));
        }

        /// <summary>
        /// A game's download from a link, not owned, is a file of My Files that installs: a licensed download that
        /// finished before the library started asks for its licence, and Install asks again; an installer after which
        /// the game is not found raises InstallFailed. A plain file does not install.
        /// </summary>
        [Fact]
        public void FinishedDownloadAsksForItsLicenceAndAFailedInstallIsReported()
        {
            SignIn();
            state.StartDownload(1);
            state.StartDownload(1004);
            Record download = Queue.Instance.Records.Single(r => r.FileID == 1004);
            Pump(() => download.State == Record.DownloadState.dsPendingEULA);
            UIEvents.ShowUIEventArgs shown = null;
            string failed = null;
            UIEvents.ShowUIEventHandler show = (s, e) => shown = e;
            UIEvents.InstallFailedEvent fail = (s, e) => failed = e.Title;
            UIEvents.ShowUI += show;
            UIEvents.InstallFailed += fail;
            try
            {
                state.DigitalLibraryManager.Initialize();
                DigitalItem game = state.DigitalLibraryManager.Find(download);
                Assert.Equal(UIEvents.UIScreen.ShowGameEULA, shown.UIScreen);
                Assert.Same(game, shown.DataContext);
                Assert.Equal("Battlefield 2", game.Name);
                Assert.False(game.IsGame);
                Assert.True(game.CanInstall());
                shown = null;
                game.Install();
                Assert.Equal(UIEvents.UIScreen.ShowGameEULA, shown.UIScreen);
                DigitalItem readme = state.DigitalLibraryManager.Find(1);
                Assert.False(readme.IsGame);
                Assert.False(readme.CanInstall());

                download.AcceptEULA();
                Pump(() => download.State == Record.DownloadState.dsFinished);
                Assert.False(game.IsGame);
                Assert.True(game.CanInstall());
                MakeRunnable(download);
                game.Install();
                Wait(() => failed);
                Assert.Equal(DigitalItem.InstallStateEnum.Idle, game.InstallState);
            }
            finally
            {
                UIEvents.ShowUI -= show;
                UIEvents.InstallFailed -= fail;
            }
            Assert.Equal("Battlefield 2", failed);
            Assert.False(state.ServiceManager.GetFromScope("bf2").Installed);
        }

        /// <summary>
        /// An installed game's patch with a download downloads by itself, and its Patch Ready notice comes as soon as
        /// it is in, and again at the next start of the library; a patch offered on the web only gets the Patch
        /// Available notice.
        /// </summary>
        [Fact]
        public void PatchesOfInstalledGamesDownloadAndRaiseTheirNotices()
        {
            foreach (string game in new[] { Path.Combine(folder, "Quake III", "quake3.exe"), Path.Combine(folder, "Battlefield 2", "BF2.exe") })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(game));
                File.WriteAllText(game, string.Empty);
            }
            SignIn();
            DigitalLibraryManager library = state.DigitalLibraryManager;
            library.Initialize();

            Service bf2 = state.ServiceManager.GetFromScope("bf2");
            DigitalItem item = library.Find(bf2);
            Assert.Equal(1101, item.Record.FileID);
            Assert.Equal(DigitalItem.StateEnum.CancelUpdate, item.State);
            PatchInfo webPatch = state.ServiceManager.Patches.Single(p => p.FilePlanetID == 0);
            Assert.NotNull(App.Notices.Find(typeof(PatchNotice), webPatch));
            Assert.Equal(DigitalItem.StateEnum.Update, library.Find(webPatch.Service).State);
            Pump(() => item.State == DigitalItem.StateEnum.PatchReady);
            PatchReadyNotice ready = (PatchReadyNotice)App.Notices.Find(typeof(PatchReadyNotice), item.PatchInfo);
            Assert.Same(item, ready.DigitalItem);
            Assert.Equal("Patch Ready: Battlefield 2", ready.Description);

            App.Notices.Remove(ready);
            library.Close();
            library.Initialize();
            item = library.Find(bf2);
            ready = (PatchReadyNotice)App.Notices.Find(typeof(PatchReadyNotice), item.PatchInfo);
            Assert.Same(item, ready.DigitalItem);

            // A patch notice dismissed for good is not made again for that version.
            ((PatchNotice)App.Notices.Find(typeof(PatchNotice), webPatch)).Dismiss();
            Assert.Null(PatchNotice.CreateNotice(webPatch, null));
            ready.Dismiss();
            Assert.Null(PatchReadyNotice.CreateNotice(item, null));
        }
    }
}
