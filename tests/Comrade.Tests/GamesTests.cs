using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using BelbeTia.DWL;
using BelbeTia.Services;
using Microsoft.Win32;
using UACComrade;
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
        private const string Quake3Key = @"HKEY_LOCAL_MACHINE\SOFTWARE\id\Quake III Arena";
        private const string Cod4Key = @"SOFTWARE\Activision\Call of Duty 4";
        private readonly string folder = Path.Combine(Path.GetTempPath(), "comrade-games-" + Guid.NewGuid().ToString("N"));

        public GamesTests()
        {
            Directory.CreateDirectory(folder);
            Registry.LocalMachine.DeleteSubKeyTree(Cod4Key, false);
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
            File.WriteAllText(path, "#!/bin/sh\necho \"$@\" > \"$(dirname \"$0\")/args.txt\"\nsleep " + seconds + "\n");
            Process.Start(new ProcessStartInfo("chmod", "+x \"" + path + "\"") { UseShellExecute = false }).WaitForExit();
        }

        [Fact]
        public void DetectsTheGamesWhoseExecutableIsWhereTheCatalogueSays()
        {
            InstallGame(Path.Combine(folder, "quake3.exe"), 0);
            string programFiles = Environment.GetEnvironmentVariable("ProgramFiles");
            Environment.SetEnvironmentVariable("ProgramFiles", folder);
            try
            {
                InstallGame(Path.Combine(folder, "Wolfenstein - Enemy Territory", "ET.exe"), 0);
                ServiceManager manager = new ServiceManager();

                Assert.True(manager.GetFromScope("quake3").Installed);
                Assert.Equal(Path.Combine(folder, "quake3.exe"), manager.GetFromScope("quake3").RunPath);
                Assert.True(manager.GetFromScope("et").Installed);
                Assert.False(manager.GetFromScope("cod4").Installed);
                Assert.Null(manager.GetFromScope("cod4").RunPath);
                Assert.IsType<GameService>(manager.GetFromID(1));
                Assert.IsNotType<GameService>(manager.GetFromScope("_comrade"));

                // A scan after the game went away finds it gone and says so.
                File.Delete(Path.Combine(folder, "quake3.exe"));
                Service changed = null;
                bool refreshed = false;
                manager.ServiceChanged += (s, e) => changed = e.Service;
                manager.ServicesRefreshed += (s, e) => refreshed = true;
                manager.Refresh();
                Assert.Same(manager.GetFromScope("quake3"), changed);
                Assert.False(changed.Installed);
                Assert.True(refreshed);
            }
            finally
            {
                Environment.SetEnvironmentVariable("ProgramFiles", programFiles);
            }
        }

        [Fact]
        public void LaunchesTheGameWithItsArgumentsAndSaysWhileItRuns()
        {
            InstallGame(Path.Combine(folder, "quake3.exe"), 2);
            Service quake3 = new ServiceManager().GetFromScope("quake3");
            IUACActions launcher = new UACActions();

            launcher.LaunchGame(quake3.RunPath, quake3.GetRunArguments("10.0.0.1:27960"));
            Assert.Equal(LaunchResult.AlreadyRunning, launcher.GetLaunchResult());
            Assert.Equal(LaunchResult.Exited, launcher.WaitForLaunchResult());
            Assert.Equal(0, launcher.GetExitCode());
            Assert.Equal("+set r_fullscreen 1 +connect 10.0.0.1:27960", File.ReadAllText(Path.Combine(folder, "args.txt")).Trim());

            launcher.LaunchGame(Path.Combine(folder, "missing.exe"), "");
            Assert.Equal(LaunchResult.Failed, launcher.GetLaunchResult());
        }

        [Fact]
        public void TheInstalledGamesGetTheirNewestListedPatch()
        {
            InstallGame(Path.Combine(folder, "quake3.exe"), 0);
            ServiceManager manager = new ServiceManager();
            for (int i = 0; i < 100 && !manager.IsPatchInfoLoaded; i++)
                Thread.Sleep(100);

            Assert.True(manager.IsPatchInfoLoaded);
            PatchInfo patch = Assert.Single(manager.Patches);
            Assert.Same(manager.GetFromScope("quake3"), patch.Service);
            Assert.Equal("132", patch.NewVerID);
            Assert.Equal(0, patch.FilePlanetID);
            Assert.False(patch.IsMandatory);
            Assert.Equal("http://127.0.0.1:18080/patch/files/q3-132.patch", patch.DownloadURL);

            // A game with no patch listed gets the null patch.
            ManualResetEvent checkedCod4 = new ManualResetEvent(false);
            ServicePatcher patcher = new ServicePatcher(manager.GetFromScope("cod4"));
            patcher.UpdateChecked += p => checkedCod4.Set();
            Assert.True(checkedCod4.WaitOne(10000));
            Assert.True(patcher.Info.IsNull);
        }
    }
}
