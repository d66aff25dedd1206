/*
 * Tests the start-up pieces: a single running copy that hands its command line to the first,
 * command-line and link parsing, the notice list, the patch check and download, the start-up
 * setup, the crash log, process watching and the protocol registry keys. Several tests change
 * process-wide state (registry keys, logging flags, the crash handler) and put it back in finally
 * blocks so later tests start clean. The second class's tests share one xUnit collection, so they
 * never run in parallel with each other.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using BelbeTia.Core;
using BelbeTia.Core.Diagnostics;
using BelbeTia.Core.Threading;
using Comrade.Reactions;
using Microsoft.CSharp;
using Microsoft.Win32;
using Xunit;

namespace Comrade.Tests
{
    /// <summary>Start-up: one running copy, the update check, the protocol registration and the notices.</summary>
    public class StartupTests
    {
        [Fact]
        public void SecondCopyHandsItsCommandLineToTheFirst()
        {
            // The second copy is a program doing what App.OnStartup does, run in its own process.
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SecondCopy.exe");
            // Compiles a small program against the assembly that holds SingleProgramInstance, so
            // the second copy really runs in another process.
            CompilerParameters options = new CompilerParameters(new[] { typeof(SingleProgramInstance).Assembly.Location }, exe);
            options.GenerateExecutable = true;
            // The compiled program joins the instance named by its first argument and returns 1 if
            // it finds itself alone, so exit code 0 proves that it saw the first copy and
            // forwarded its whole command line.
            CompilerResults compiled = new CSharpCodeProvider().CompileAssemblyFromSource(options,
                "class P { static int Main(string[] a) { var spi = new BelbeTia.Core.SingleProgramInstance(); spi.SetFirstInstance(a[0]);" +
                " if (spi.IsSingleInstance) return 1; spi.RaiseOtherProcess(System.Environment.CommandLine); return 0; } }");
            Assert.Empty(compiled.Errors);

            // A fresh GUID name keeps this run from meeting a copy left by another test or
            // program.
            string name = "comrade-test-" + Guid.NewGuid().ToString("N");
            string link = "comrade:download?fileid=42&login=bob";
            string received = null;
            // The data may arrive after the second process has exited, so the test waits on this
            // event rather than reading received straight away.
            ManualResetEvent got = new ManualResetEvent(false);
            using (SingleProgramInstance first = new SingleProgramInstance())
            {
                first.DataReceived += (s, e) => { received = e.Data; got.Set(); };
                first.SetFirstInstance(name);
                Assert.True(first.IsSingleInstance);

                // Arguments are the instance name then the link, matching a[0] in the compiled
                // program; the link reaches the first copy inside Environment.CommandLine.
                Process second = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + name + " " + link) { UseShellExecute = false });
                Assert.True(second.WaitForExit(30000));
                Assert.Equal(0, second.ExitCode);
                Assert.True(got.WaitOne(10000));
                Assert.Contains(link, received);
            }
        }

        [Fact]
        public void CommandLineYieldsTheLoginAndTheDownloadOfItsLink()
        {
            // The executable path holds spaces and is quoted, and the link is quoted too; the
            // login comes from the link's login parameter, and fileid and nick go to
            // DownloadProtocol.
            CommandLine link = new CommandLine("\"C:\\Program Files\\Comrade\\Comrade.exe\" /patchfailed \"comrade:download?fileid=42&nick=bobby&login=bob\"");
            Assert.True(link.PatchFailed);
            Assert.Equal("bob", link.Login);
            Assert.Equal("42", link.DownloadProtocol.FileId);
            Assert.Equal("bobby", link.DownloadProtocol.Nick);
            // After ConsumeProtocol both the link text and its parsed download read null.
            link.ConsumeProtocol();
            Assert.Null(link.ProtocolString);
            Assert.Null(link.DownloadProtocol);

            // Options take either ':' or '=' before their value, and the test expects -debug:4 to
            // read as Verbose; a link with a nick but no fileid yields no download.
            CommandLine options = new CommandLine("Comrade.exe -login:alice -password=secret -debug:4 comrade:download?nick=bobby");
            Assert.Equal("alice", options.Login);
            Assert.Equal("secret", options.Password);
            Assert.Equal(BelbeTia.Core.Diagnostics.Logger.Category.Verbose, options.DebugLevel);
            Assert.Null(options.DownloadProtocol);

            // A malformed link, on the first copy's command line or forwarded to it, gives no download.
            Assert.Null(new CommandLine("Comrade.exe comrade://[broken").DownloadProtocol);
            // A port beyond the valid range fails to parse, so again no download.
            Assert.Null(new CommandLine("Comrade.exe comrade://host:99999999/?fileid=4").DownloadProtocol);
        }

        [Fact]
        public void NoticesAreKeptNewestFirstOnePerTypeAndData()
        {
            Notices notices = new Notices();
            TestNotice a = new TestNotice("a");
            // The pause gives b a later creation time than a; although b is added first, the list
            // orders by that time, newest first.
            Thread.Sleep(20);
            TestNotice b = new TestNotice("b");
            notices.Add(b);
            notices.Add(a);
            Assert.Equal(new[] { b, a }, notices);

            // The same type and data replaces the old notice in its place; a repeated message counts up.
            Thread.Sleep(20);
            // a2 has a's type and data, so it takes a's place, second after b, rather than being
            // added.
            TestNotice a2 = new TestNotice("a");
            notices.Add(a2);
            Assert.Equal(new[] { b, a2 }, notices);
            notices.Add(new TestMessage(7));
            // A second message from 7 merges with the first: the count stays at 3 and the new
            // instance carries a count of 2.
            TestMessage again = new TestMessage(7);
            notices.Add(again);
            Assert.Equal(3, notices.Count);
            Assert.Equal(2, again.Count);

            // With b marked seen, NoticeNext picks the newest notice, the repeated message, and
            // calls its Notice.
            notices.SetSeen(typeof(TestNotice), "b", true);
            notices.NoticeNext();
            Assert.True(again.Noticed);
            // Remove reports true when a match was there; Find then finds nothing.
            Assert.True(notices.Remove(typeof(TestNotice), "a"));
            Assert.Null(notices.Find(typeof(TestNotice), "a"));
        }

        /// <summary>
        /// Smallest concrete notice: fixed texts, with Notice recording that it ran.
        /// </summary>
        private class TestNotice : NoticeBase
        {
            public bool Noticed;
            public TestNotice(object data) : base("Test", false, data) { }
            public override string Title { get { return "t"; } }
            public override string Details { get { return "d"; } }
            public override string Description { get { return "n"; } }
            public override void Notice() { Noticed = true; }
        }

        /// <summary>
        /// Message notice keyed by the sender number passed to the base class.
        /// </summary>
        private class TestMessage : MessageNotice
        {
            public bool Noticed;
            public TestMessage(int from) : base(from) { }
            public override string Title { get { return "t"; } }
            public override string Details { get { return "d"; } }
            public override string Description { get { return "n"; } }
            public override void Notice() { Noticed = true; }
        }
    }

    /// <summary>
    /// xUnit never runs tests in the same collection in parallel, which matters because these share
    /// the registry and global logging.
    /// </summary>
    [Collection("StandIn")]
    public class StartupStandInTests
    {
        [Fact]
        public void UpdateCheckFindsThePatchAndDownloadsItWithProgress()
        {
            Versioning versioning = new Versioning();
            versioning.Init(false);
            List<PatchState> states = new List<PatchState>();
            List<int> progress = new List<int>();
            ManualResetEvent checkDone = new ManualResetEvent(false), ready = new ManualResetEvent(false);
            // Every state change is recorded; the first Idle marks the end of the check.
            versioning.StateChanged += (s, e) => { states.Add(versioning.State); if (versioning.State == PatchState.Idle) checkDone.Set(); };
            versioning.DownloadProgress += (s, e) => progress.Add(e.PctComplete);
            versioning.PatchReadyChanged += (s, e) => ready.Set();

            versioning.UpdateCheck(false);
            Assert.True(checkDone.WaitOne(10000));
            // The first four recorded states belong to the check, so the download's states start
            // at index 4.
            Assert.Equal(new[] { PatchState.Checking, PatchState.CheckComplete, PatchState.HaveResults, PatchState.Idle }, states.ToArray());
            Assert.True(versioning.PatchAvailable);
            Assert.False(versioning.PatchMandatory);
            Assert.Equal("Comrade 1.0.1", versioning.PatchName);
            Assert.True(versioning.DownloadRequired);

            versioning.DownloadPatch();
            Assert.True(ready.WaitOne(10000));
            Assert.True(versioning.PatchReady);
            Assert.NotEmpty(progress);
            // The last progress report must be 100, showing that the download ran to completion.
            Assert.Equal(100, progress[progress.Count - 1]);
            Assert.Equal(new[] { PatchState.Downloading, PatchState.DownloadingComplete, PatchState.Idle }, states.GetRange(4, 3).ToArray());
        }

        [Fact]
        public void CancelledPatchDownloadIsNotReady()
        {
            Versioning versioning = new Versioning();
            CountdownEvent idle = new CountdownEvent(2);
            // Cancelling in the first progress report stops the download.
            versioning.DownloadProgress += (s, e) => e.Cancel = true;
            versioning.StateChanged += (s, e) => { if (versioning.State == PatchState.Idle) idle.Signal(); };
            // The check and then the cancelled download each end in Idle.
            versioning.UpdateCheck(true);
            Assert.True(idle.Wait(10000));
            Assert.False(versioning.PatchReady);
            // The patch stays not ready and still needs a download.
            Assert.True(versioning.DownloadRequired);
        }

        [Fact]
        public void SetupTakesTheCommandLineThePatchedCopyLeftAndTurnsOnLogging()
        {
            // What the copy that applied a patch left for the copy the patch starts again.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\BelbeTia\Comrade"))
                key.SetValue("ReLaunchParms", "-debug:verbose comrade:download?fileid=42&login=bob");
            ApplicationSetup setup = new ApplicationSetup();
            try
            {
                // The stored ReLaunchParms win over the arguments passed in: the login is bob from
                // the stored link, while the passed arguments become the new ReLaunchParms.
                setup.Initialize(new[] { "-login:alice" });
                Assert.Equal("bob", setup.CommandLine.Login);
                Assert.Equal("42", setup.CommandLine.DownloadProtocol.FileId);
                Assert.Equal("-login:alice", setup.Versioning.ReLaunchParms);
                // -debug:verbose in the stored text turns on file logging and sets the downloader
                // queue to Verbose.
                Assert.True(Log.LogToFile);
                Assert.Equal(System.Diagnostics.TraceLevel.Verbose, BelbeTia.Downloader.Queue.DebugLevel);
                Assert.Equal("Comrade", Path.GetFileName(Information.DataRoot));
                // A fresh Versioning reads no ReLaunchParms, so Initialize removed the stored
                // value after reading it.
                Assert.Null(new Versioning().ReLaunchParms);
            }
            finally
            {
                // Logging settings are global; they are reset so later tests don't write to the
                // file.
                Log.LogToFile = Log.LogTime = false;
                Log.LogLevel.Level = Logger.Category.Warning;
            }
        }

        [Fact]
        public void ACrashInAStartWithoutDebugIsWrittenToTheLogFile()
        {
            // As App.OnStartup sets it up, with no -debug on the command line.
            CrashHandler.SetProductInformation(10489, "Comrade", Versioning.VER_UNIQUEID, Versioning.VER_DISTID);
            // Started with no -debug, yet the crash below still has to reach the log file.
            new ApplicationSetup().Initialize(new string[0]);
            string crash = "crash " + Guid.NewGuid();
            try
            {
                CrashHandler.UnhandledExceptionHandler(null, new UnhandledExceptionEventArgs(new InvalidOperationException(crash), true));
                // The log holds a header line with the product details passed above, then the
                // exception type and its unique message, which ties the entry to this run.
                Assert.Contains("Unhandled exception in Comrade (product 10489, version 1000, distribution 1)" + Environment.NewLine +
                    "System.InvalidOperationException: " + crash, File.ReadAllText(Log.LogFile));
            }
            finally
            {
                Log.LogToFile = false;
            }
        }

        [Fact]
        public void ProcessWatcherCallsBackOnceTheProcessEndsOrFailsToStart()
        {
            // As App.OnStartup sets it: Exited comes on the UI thread, after CreateProcessWatcher returned.
            ApplicationSetup setup = new ApplicationSetup();
            // Exited is marshalled through this hidden form onto the UI thread, so the loop below
            // must pump messages.
            setup.SynchronizingObject = new HiddenForm("ComradeSynchronizer");
            new ApplicationState(setup);
            bool ended = false;
            Assert.NotNull(ProcessWatcher.CreateProcessWatcher("/bin/true", () => ended = true));
            // Pumps messages for up to 500 × 20 ms, about 10 seconds, stopping as soon as the
            // callback runs.
            for (int i = 0; i < 500 && !ended; i++)
            {
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(ended);

            int calls = 0;
            // A program that can't start gives no watcher, and the callback runs exactly once
            // before the call returns.
            Assert.Null(ProcessWatcher.CreateProcessWatcher("/no/such/patch.exe", () => calls++));
            Assert.Equal(1, calls);
        }

        [Fact]
        public void RegistryCheckFindsTheMissingProtocolKeyAndTheFixWritesIt()
        {
            string exe = @"C:\Games\Comrade\Comrade.exe";
            // With throwOnMissingSubKey false, the delete is a no-op when the key is absent, so
            // the check sees a missing key either way.
            Registry.ClassesRoot.DeleteSubKeyTree("comrade", false);
            Assert.False(RegistryKeyCheck.CheckRegistryKeys(exe));
            try
            {
                RegistryKeyCheck.FixRegistryKeys(exe);
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Classes\comrade"))
                {
                    Assert.Equal("URL:Comrade Protocol", key.GetValue(null));
                    Assert.Equal("", key.GetValue("URL Protocol"));
                    Assert.Equal(exe, key.OpenSubKey("DefaultIcon").GetValue(null));
                    // The open command quotes both the exe and the %1 link argument, so paths and
                    // links with spaces stay whole.
                    Assert.Equal("\"" + exe + "\" \"%1\"", key.OpenSubKey(@"shell\open\command").GetValue(null));
                }
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\MozillaPlugins\@comrade.belbetia.com/comrade"))
                    Assert.Equal(@"C:\Games\Comrade\npcomrade.dll", key.GetValue("Path"));
            }
            finally
            {
                // Both keys are removed again whether or not the assertions passed.
                Registry.LocalMachine.DeleteSubKeyTree(@"Software\Classes\comrade", false);
                Registry.LocalMachine.DeleteSubKeyTree(@"Software\MozillaPlugins\@comrade.belbetia.com/comrade", false);
            }
        }
    }
}

namespace Comrade.Tests
{
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>The WinForms helpers of namespace BelbeTia.Controls, under Mono.</summary>
    public class WinFormsControlTests
    {
        [Fact]
        public void ImageListBoxDrawsEachItemsImageBesideItsText()
        {
            using (Bitmap red = new Bitmap(16, 16))
            using (BelbeTia.Controls.ImageListBox list = new BelbeTia.Controls.ImageListBox())
            using (Bitmap shot = new Bitmap(100, 40))
            {
                using (Graphics g = Graphics.FromImage(red))
                    g.Clear(Color.Red);
                list.Size = new Size(100, 40);
                list.Items.Add("game");
                list.ImageItems.Add(red);
                list.DrawToBitmap(shot, new Rectangle(0, 0, 100, 40));
                // Point x 8 lies inside the 16-pixel image at the left of the first row, at half
                // its height, so it must be red.
                Assert.Equal(Color.Red.ToArgb(), shot.GetPixel(8, list.ItemHeight / 2).ToArgb());
            }
        }

        [Fact]
        public void FormShowsOverANativeOwnerCentred()
        {
            using (System.Windows.Forms.Form owner = new System.Windows.Forms.Form())
            using (BelbeTia.Controls.Form form = new BelbeTia.Controls.Form())
            {
                owner.StartPosition = FormStartPosition.Manual;
                owner.SetBounds(100, 100, 400, 300);
                owner.Show();
                form.StartPosition = FormStartPosition.CenterParent;
                form.Size = new Size(200, 100);
                // Shown over the owner's native handle rather than over a Form.
                form.Show(owner.Handle);
                Assert.True(form.Visible);
                // Centred: x = 100 + (400 − 200) / 2 = 200 and y = 100 + (300 − 100) / 2 = 200.
                Assert.Equal(new Point(200, 200), form.Location);
            }
        }
    }
}
