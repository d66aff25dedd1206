/*
 * Tests the games catalogue: detecting installed games, launching them, watching their processes
 * and finding their patches. Each test writes a shell script as a game executable, either in the
 * install path the constructor puts in the registry or under the folder the ProgramFiles variable
 * names. It then builds ApplicationState so that App.ServiceManager finds the game. The script
 * writes its arguments to args.txt and sleeps, so a launch can be checked by what it received and
 * by the process monitor seeing it start and end.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using BelbeTia.Core.Reactions;
using BelbeTia.DWL;
using BelbeTia.Services;
using Comrade.Reactions;
using Microsoft.Win32;
using Xunit;

namespace Comrade.Tests
{
    /// <summary>
    /// Games: the services catalogue, detection of installed games, launching them and their patches.
    /// A "game" here is a small script put where the catalogue's registry value or path points.
    /// </summary>
    [Collection("StandIn")]
    public class GamesTests : IDisposable
    {
        /// <summary>
        /// Includes the hive because Registry.SetValue takes a full key name; Dispose deletes the
        /// same key relative to LocalMachine.
        /// </summary>
        private const string Quake3Key = @"HKEY_LOCAL_MACHINE\SOFTWARE\id\Quake III Arena";
        private const string Cod4Key = @"SOFTWARE\Activision\Call of Duty 4";
        private readonly string folder = Path.Combine(Path.GetTempPath(), "comrade-games-" + Guid.NewGuid().ToString("N"));

        public GamesTests()
        {
            Directory.CreateDirectory(folder);
            // Removing this key keeps the cod4 game not installed in every test.
            Registry.LocalMachine.DeleteSubKeyTree(Cod4Key, false);
            // SetValue creates the key if it is missing, pointing that game's install path at the
            // temporary folder.
            Registry.SetValue(Quake3Key, "INSTALLPATH", folder);
        }

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\id\Quake III Arena", false);
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Puts a game at <paramref name="path"/>: it writes its arguments to args.txt beside it, then
        /// runs for <paramref name="seconds"/>.
        /// </summary>
        private static void InstallGame(string path, int seconds)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The script writes "$@" to args.txt in its own directory and then sleeps for the
            // given number of seconds.
            File.WriteAllText(path, "#!/bin/sh\necho \"$@\" > \"$(dirname \"$0\")/args.txt\"\nsleep " + seconds + "\n");
            // chmod makes the script executable, and WaitForExit makes sure this is done before
            // the game is scanned or launched.
            Process.Start(new ProcessStartInfo("chmod", "+x \"" + path + "\"") { UseShellExecute = false }).WaitForExit();
        }

        [Fact]
        public void ListsAsInstalledTheGamesWhoseExecutableIsWhereTheCatalogueSays()
        {
            InstallGame(Path.Combine(folder, "quake3.exe"), 0);
            string programFiles = Environment.GetEnvironmentVariable("ProgramFiles");
            // Points ProgramFiles at the temporary folder so the catalogue's ProgramFiles-based
            // path finds the script written below. The finally block restores the old value.
            Environment.SetEnvironmentVariable("ProgramFiles", folder);
            ServiceCollections collections = new ServiceCollections();
            try
            {
                InstallGame(Path.Combine(folder, "Wolfenstein - Enemy Territory", "ET.exe"), 0);
                // App.ServiceManager is only read after this construction, in every test here.
                new ApplicationState(new ApplicationSetup());
                collections.Initialize();

                Service quake3 = App.ServiceManager.GetFromScope("quake3");
                // Only games whose executable exists count as installed, in this order: the
                // registry-located game, then the ProgramFiles one.
                Assert.Equal(new[] { quake3, App.ServiceManager.GetFromScope("et") }, collections.InstalledGames.Select(i => i.Service));
                Assert.Equal(Path.Combine(folder, "quake3.exe"), quake3.RunPath);
                // A game not found on disk has no RunPath.
                Assert.Null(App.ServiceManager.GetFromScope("cod4").RunPath);
                // All supported games: the catalogue's games, not the program's own entry.
                Assert.Equal(6, collections.AllGames.Count);
                Assert.DoesNotContain(App.ServiceManager.GetFromScope("_comrade"), collections.AllGames);

                // A scan after the game went away finds it gone.
                File.Delete(Path.Combine(folder, "quake3.exe"));
                // Refresh rescans the disk, and InstalledGames follows without collections being
                // initialised again.
                App.ServiceManager.Refresh();
                Assert.False(quake3.Installed);
                Assert.Equal(new[] { App.ServiceManager.GetFromScope("et") }, collections.InstalledGames.Select(i => i.Service));
            }
            finally
            {
                collections.Close();
                Environment.SetEnvironmentVariable("ProgramFiles", programFiles);
            }
        }

        [Fact]
        public void LaunchesTheGameWithItsArgumentsAndKnowsWhileItRuns()
        {
            InstallGame(Path.Combine(folder, "quake3.exe"), 2);
            new ApplicationState(new ApplicationSetup());
            Service quake3 = App.ServiceManager.GetFromScope("quake3");
            ProcessMonitor monitor = new ProcessMonitor();
            ManualResetEvent ended = new ManualResetEvent(false);
            // ended is set once ActiveProcess becomes null, that is, when the launched script has
            // exited.
            monitor.ActiveProcessChanged += (s, e) => { if (monitor.ActiveProcess == null) ended.Set(); };

            // The script sleeps two seconds, long enough for the checks before the wait below.
            Assert.True(monitor.Launch(quake3, "10.0.0.1:27960"));
            Assert.Same(quake3, monitor.ActiveProcess.Service);
            Assert.Same(monitor.ActiveProcess, monitor.Find(quake3));
            // Already running: not started again.
            Assert.False(monitor.Launch(quake3, null));
            Assert.Single(monitor.RunningProcesses);

            Assert.True(ended.WaitOne(10000));
            Assert.Null(monitor.Find(quake3));
            // The script saw the fullscreen setting followed by connect with the address passed to
            // Launch.
            Assert.Equal("+set r_fullscreen 1 +connect 10.0.0.1:27960", File.ReadAllText(Path.Combine(folder, "args.txt")).Trim());

            // A game that is not installed does not start.
            Assert.False(monitor.Launch(App.ServiceManager.GetFromScope("cod4"), null));
            Assert.Empty(monitor.RunningProcesses);

            // A patch run through a ProcessWatcher is a running process of its game until it ends.
            string patch = Path.Combine(folder, "patch", "q3-132.exe");
            InstallGame(patch, 1);
            ended.Reset();
            // Watch registers the patch as the game's running process, so Launch is refused while
            // it runs. Its callback sets ended when it exits.
            Assert.NotNull(monitor.Watch(patch, quake3, () => ended.Set()));
            Assert.Equal(patch, monitor.Find(quake3).Path);
            Assert.False(monitor.Launch(quake3, null));
            Assert.True(ended.WaitOne(10000));
            Assert.Empty(monitor.RunningProcesses);
        }

        [Fact]
        public void TheInstalledGamesGetTheirNewestListedPatch()
        {
            InstallGame(Path.Combine(folder, "quake3.exe"), 0);
            new ApplicationState(new ApplicationSetup());
            ServiceManager manager = App.ServiceManager;
            // Patch information loads in the background, so the test polls up to 100 times at 100
            // ms each.
            for (int i = 0; i < 100 && !manager.IsPatchInfoLoaded; i++)
                Thread.Sleep(100);

            Assert.True(manager.IsPatchInfoLoaded);
            PatchInfo patch = Assert.Single(manager.Patches);
            Assert.Same(manager.GetFromScope("quake3"), patch.Service);
            Assert.Equal("132", patch.NewVerID);
            Assert.Equal(0, patch.FilePlanetID);
            Assert.False(patch.IsMandatory);
            Assert.Equal("http://127.0.0.1:18080/patch/gamepatches/q3-132.patch", patch.DownloadURL);

            // It makes the patch notice, which goes to the patch when acted on.
            PatchInfo activated = null;
            // The notice made from the patch is found again by its type and patch, and Notice()
            // hands that patch to the callback.
            App.Notices.Add(PatchNotice.CreateNotice(patch, p => activated = p));
            INotice notice = App.Notices.Find(typeof(PatchNotice), patch);
            Assert.Equal("Patch Available: Quake III", ((PatchNotice)notice).Description);
            notice.Notice();
            Assert.Same(patch, activated);

            // A game with no patch listed gets the null patch.
            ManualResetEvent checkedCod4 = new ManualResetEvent(false);
            ServicePatcher patcher = new ServicePatcher(manager.GetFromScope("cod4"));
            // UpdateChecked fires when this patcher's check ends. With no patch listed, Info is
            // the null patch.
            patcher.UpdateChecked += p => checkedCod4.Set();
            Assert.True(checkedCod4.WaitOne(10000));
            Assert.True(patcher.Info.IsNull);
        }
    }
}
