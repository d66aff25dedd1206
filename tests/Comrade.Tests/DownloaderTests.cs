/*
 * Tests the download queue end to end. Each test turns a download link into a record through Add,
 * then calls Queue.Think repeatedly in Pump until the record reaches the state the test expects.
 * Files written locally are compared with the bytes the fixture serves from its files folder. The
 * queue is one shared instance, so the constructor and Dispose both empty it, reset the user to 1,
 * clear the Subscription registry key and point new records at a temporary folder unique to this
 * test instance.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using BelbeTia.Downloader;
using ComradeServer;
using Microsoft.Win32;
using Xunit;
using Record = BelbeTia.Downloader.Record;

namespace Comrade.Tests
{
    /// <summary>
    /// The download queue (003) and its engine, driven through Queue and Record against the stand-in's file service.
    /// </summary>
    [Collection("StandIn")]
    public class DownloaderTests : IDisposable
    {
        /// <summary>
        /// Gives the served data folder (DataDir) and a server (Server) on which a test can map its
        /// own handlers.
        /// </summary>
        private readonly StandInFixture standIn;
        private readonly Queue queue;
        /// <summary>
        /// The GUID makes the folder unique per test instance, so files left by one test never meet
        /// another. Nothing creates it up front; a download or a test makes it, which is why
        /// Dispose checks that it exists.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "comrade-downloads-" + Guid.NewGuid().ToString("N"));

        public DownloaderTests(StandInFixture standIn)
        {
            this.standIn = standIn;
            // Queue.Instance keeps its records between tests, so they are cleared on the next
            // lines.
            queue = Queue.Instance;
            // Records belong to a user, and every Add below queues for user 1. This value must
            // match for queue.Records to show them.
            Queue.UserId = 1;
            queue.RemoveAll();
            // Passing false means a missing key is not an error, as on the first run.
            Registry.CurrentUser.DeleteSubKeyTree(Queue.KeySoftware + @"\Subscription", false);
            // This must be set before any Add so that new records download into the temporary
            // folder.
            Record.DefaultDirectory = folder;
        }

        public void Dispose()
        {
            // Repeats the constructor's cleanup, so records left paused or running by a test do
            // not carry over.
            queue.RemoveAll();
            Registry.CurrentUser.DeleteSubKeyTree(Queue.KeySoftware + @"\Subscription", false);
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        /// <summary>
        /// Prefixes the query with the download link scheme, parses it, queues it for user 1 and
        /// returns the newest record. The assert fails the test if the link is refused. Taking Last
        /// relies on Records keeping insertion order.
        /// </summary>
        private Record Add(string query)
        {
            Assert.True(Queue.Add(Queue.Parse("comrade://download/?" + query), 1));
            return queue.Records.Last();
        }

        /// <summary>
        /// Calls Think up to 1000 times, 10 ms apart, which is about ten seconds plus the time
        /// Think itself takes. It stops as soon as done holds. The final assert turns a timeout
        /// into a failure rather than a silent pass.
        /// </summary>
        private static void Pump(Func<bool> done)
        {
            for (int i = 0; i < 1000 && !done(); i++)
            {
                // The engine only advances when Think is called, so without this loop no download
                // would move.
                Queue.Think(DateTime.Now);
                Thread.Sleep(10);
            }
            Assert.True(done());
        }

        private byte[] Served(string name)
        {
            // The file as the fixture serves it, read from DataDir/files.
            return File.ReadAllBytes(Path.Combine(standIn.DataDir, "files", name));
        }

        [Fact]
        public void ComradeLinkIsQueuedForTheUserAndDownloaded()
        {
            // A link with no file id parses to null.
            Assert.Null(Queue.Parse("comrade://download/?title=no%20file"));
            // Text before the link is skipped, and the colon form fileid:1 still gives FileId "1".
            // The percent-encoded title decodes to the value checked below.
            Queue.DownloadProtocol link = Queue.Parse("Open comrade://download/?fileid:1&title=My%20notes%20%26%20100%25");
            Assert.Equal("1", link.FileId);
            Assert.True(Queue.Add(link, 1));
            // Adding the same link again, rebuilt from link.Protocol, returns true, but the Single
            // below shows that no second record is made.
            Assert.True(Queue.Add(Queue.Parse(link.Protocol), 1));
            Record record = Assert.Single(queue.Records);
            int progress = 0;
            // Counts BytesReceived notifications, to show that progress is reported during the
            // transfer and not only at the end.
            record.PropertyChanged += (s, e) => progress += e.PropertyName == "BytesReceived" ? 1 : 0;
            Assert.True(Queue.WorkToBeDone);

            Pump(() => record.State == Record.DownloadState.dsFinished);

            Assert.Equal(Record.DetailedStateEnum.stateDownload_Complete, record.DetailedState);
            Assert.Equal("My notes & 100%", record.Title);
            // The link names no file, so readme.txt comes from the file service's side of the
            // transfer.
            Assert.Equal("readme.txt", record.Filename);
            Assert.Equal(Served("readme.txt"), File.ReadAllBytes(Path.Combine(folder, "readme.txt")));
            Assert.Equal(record.BytesTotal, record.BytesReceived);
            Assert.True(progress > 0);
            // With its only record finished, the queue reports no work left.
            Assert.False(Queue.WorkToBeDone);
            Assert.Equal(1, queue.GetStateCount(CDownloadRecord.DownloadState.downloaded));
        }

        [Fact]
        public void DownloadIsPausedCancelledRetriedAndResumedFromItsPartialFile()
        {
            // realfilename makes the local name notes.txt, although file 1 serves the same bytes
            // as readme.txt.
            Record record = Add("fileid=1&realfilename=notes.txt");
            // Paused before any Think, so the ten passes below leave it pending and not running.
            record.IsPaused = true;
            for (int i = 0; i < 10; i++)
                Queue.Think(DateTime.Now);
            Assert.Equal(Record.DownloadState.dsPending, record.State);
            Assert.False(record.IsRunning);

            // Cancelling the paused record moves it to dsError with stateDownload_Canceled, and
            // Retry then brings it back.
            Assert.True(record.Cancel(true));
            Pump(() => record.State == Record.DownloadState.dsError);
            Assert.Equal(Record.DetailedStateEnum.stateDownload_Canceled, record.DetailedState);
            Assert.True(record.Retry());

            // A partial file of the wrong bytes is gone on from, so the whole file fails its hash.
            Directory.CreateDirectory(folder);
            // One hundred zero bytes sit where the download will write notes.txt.
            File.WriteAllBytes(Path.Combine(folder, "notes.txt"), new byte[100]);
            record.IsPaused = false;
            Pump(() => record.State == Record.DownloadState.dsError
                && record.DetailedState == Record.DetailedStateEnum.stateFinalError_BadHash);

            // A second Retry after the hash failure finishes with the served bytes, so the bad
            // partial file is not kept for this attempt.
            Assert.True(record.Retry());
            Pump(() => record.State == Record.DownloadState.dsFinished);
            // GetRunFilePath gives the local path of the finished file.
            Assert.Equal(Served("readme.txt"), File.ReadAllBytes(record.GetRunFilePath()));
        }

        /// <summary>
        /// PauseToggle, enabled while the record runs, flips its pause.
        /// </summary>
        private static void PauseToggle(Record record)
        {
            // Asserting IsRunning makes the test fail if the record is toggled when the toggle
            // would not be offered.
            Assert.True(record.IsRunning);
            record.IsPaused = !record.IsPaused;
        }

        /// <summary>
        /// A download paused in the middle of its transfer still runs for PauseToggle, which resumes it from its partial
        /// file. The transfer sends the first half of the file, then holds until the download lets it go.
        /// </summary>
        [Fact]
        public void DownloadPausedWithTheToggleIsResumedWithIt()
        {
            byte[] served = Served("readme.txt");
            ManualResetEvent stopped = new ManualResetEvent(false);
            // The handler mapped at held answers in two ways. A request with a Range header gets
            // 206 and the bytes from the requested offset to the end. A plain request is promised
            // the whole length, sent only the first half, held open for up to ten seconds and then
            // aborted.
            standIn.Server.Map("held", ctx =>
            {
                string range = ctx.Request.Headers["Range"];
                if (range != null)
                {
                    // Substring(6) drops the six characters before the offset and TrimEnd drops
                    // the trailing dash, so "bytes=512-" gives 512. Only an open-ended range is
                    // read.
                    int from = int.Parse(range.Substring(6).TrimEnd('-'));
                    // For a 1024-byte file and an offset of 512, the header reads "bytes
                    // 512-1023/1024".
                    ctx.Response.AddHeader("Content-Range", "bytes " + from + "-" + (served.Length - 1) + "/" + served.Length);
                    StandInServer.Reply(ctx, 206, "application/octet-stream", served.Skip(from).ToArray());
                    return;
                }
                ctx.Response.ContentLength64 = served.Length;
                ctx.Response.OutputStream.Write(served, 0, served.Length / 2);
                ctx.Response.OutputStream.Flush();
                // Holding the first response keeps the transfer in mid-flight while the test
                // pauses it. The finally block sets stopped, so the handler returns even if an
                // assert fails.
                stopped.WaitOne(10000);
                ctx.Response.Abort();
            });
            try
            {
                Record record = Add("fileid=1&url=" + standIn.Server.BaseUrl + "held");
                // Waits until part of the first half has arrived.
                Pump(() => record.BytesReceived > 0);

                PauseToggle(record);
                // Two Think passes let the engine act on the pause. The record falls back to
                // pending, yet IsRunning stays true, as the second toggle asserts.
                Queue.Think(DateTime.Now);
                Queue.Think(DateTime.Now);
                Assert.True(record.IsPaused);
                Assert.Equal(Record.DownloadState.dsPending, record.State);

                // Unpausing can only finish through the handler's Range branch, because the plain
                // request is aborted. The complete file below therefore shows the download resumed
                // from its partial file.
                PauseToggle(record);
                Pump(() => record.State == Record.DownloadState.dsFinished);
                Assert.Equal(served, File.ReadAllBytes(record.GetRunFilePath()));
            }
            finally
            {
                stopped.Set();
            }
        }

        /// <summary>
        /// Pause All pauses every download, a failed one too, and Resume All resumes the pending ones only; the failed
        /// one that is retried starts.
        /// </summary>
        [Fact]
        public void DownloadRetriedAfterPauseAllAndResumeAllRuns()
        {
            Record record = Add("fileid=1");
            // Cancel(false) also ends in dsError.
            Assert.True(record.Cancel(false));
            Pump(() => record.State == Record.DownloadState.dsError);
            // Pause All: every record, including the failed one.
            foreach (Record paused in queue.Records)
                paused.IsPaused = true;
            // Resume All touches only pending records, so the failed record stays paused.
            foreach (Record resumed in queue.Records.Where(r => r.State == Record.DownloadState.dsPending))
                resumed.IsPaused = false;

            // Retry runs the paused, failed record to completion and leaves it unpaused.
            Assert.True(record.Retry());
            Pump(() => record.State == Record.DownloadState.dsFinished);
            Assert.False(record.IsPaused);
        }

        /// <summary>
        /// A download whose folder cannot be made stops before its transfer, pending, to be retried, and does not start
        /// again by itself; once the folder can be made, Retry (after the program's check of the folder) finishes it.
        /// </summary>
        [Fact]
        public void DownloadWhoseFolderCannotBeMadeWaitsToBeRetried()
        {
            // A plain file named blocker sits where a folder is needed, so creating
            // blocker/downloads fails.
            string blocker = Path.Combine(folder, "blocker");
            Directory.CreateDirectory(folder);
            File.WriteAllText(blocker, string.Empty);
            Record record = Add("fileid=1");
            // Setting Directory on the record replaces DefaultDirectory for this download only.
            record.Directory = Path.Combine(blocker, "downloads");
            Record.DetailedStateEnum reported = Record.DetailedStateEnum.stateLoad;
            // Captures DetailedState only at the moment State turns pending, so later state
            // changes do not overwrite what was reported then.
            record.PropertyChanged += (s, e) => reported = e.PropertyName == "State" && record.State == Record.DownloadState.dsPending ? record.DetailedState : reported;

            // stateLoad is only the starting value, so any other value means the pending
            // transition has been seen.
            Pump(() => reported != Record.DetailedStateEnum.stateLoad);
            Assert.Equal(Record.DetailedStateEnum.PreDownloadRetrying, reported);
            // More Think passes leave the record pending, showing that it does not retry by
            // itself.
            Queue.Think(DateTime.Now);
            Queue.Think(DateTime.Now);
            Assert.Equal(Record.DownloadState.dsPending, record.State);

            // With the blocker gone the folder can be made, and Retry finishes the download into
            // the nested path.
            File.Delete(blocker);
            Assert.True(record.Retry());
            Pump(() => record.State == Record.DownloadState.dsFinished);
            Assert.Equal(Served("readme.txt"), File.ReadAllBytes(Path.Combine(blocker, "downloads", "readme.txt")));
        }

        [Fact]
        public void WrongFileIdOrSizeEndsInAnError()
        {
            // A file id the file service does not know ends in a not-found error.
            Record missing = Add("fileid=999");
            Pump(() => missing.State == Record.DownloadState.dsError);
            Assert.Equal(Record.DetailedStateEnum.stateError_GHTTPFileNotFound, missing.DetailedState);

            // A declared size of 5 that differs from the served file gives
            // stateFinalError_WrongFileSize.
            Record wrongSize = Add("fileid=1&filesize=5");
            Pump(() => wrongSize.State == Record.DownloadState.dsError);
            Assert.Equal(Record.DetailedStateEnum.stateFinalError_WrongFileSize, wrongSize.DetailedState);
        }

        [Fact]
        public void FinishedZipUnzipsWithProgress()
        {
            // File 2 is an archive, as IsZipFile confirms.
            Record record = Add("fileid=2");
            Pump(() => record.State == Record.DownloadState.dsFinished);
            Assert.True(record.IsZipFile);
            string target = Path.Combine(folder, "unzipped");
            // Init sets the source and target, and StartAsync extracts in the background. The test
            // learns the outcome only through ProgressChanged and Completed.
            FileOperationUnzip unzip = new FileOperationUnzip(record);
            unzip.Init(record.GetRunFilePath(), target);
            int percent = 0;
            AsyncCompletedEventArgs result = null;
            unzip.ProgressChanged += (s, e) => percent = Math.Max(percent, e.ProgressPercentage);
            unzip.Completed += (s, e) => result = e;

            unzip.StartAsync();

            // Both must be seen within ten seconds: the Completed event and a progress report of
            // 100.
            Assert.True(SpinWait.SpinUntil(() => result != null && percent == 100, 10000));
            Assert.Null(result.Error);
            Assert.False(unzip.IsBusy);
            // The extracted files' sizes must add up to the archive's uncompressed size, and the
            // nested maps folder shows that paths inside the archive are kept.
            Assert.Equal(FileOperationUnzip.GetUncompressedSize(record.GetRunFilePath()),
                (ulong)Directory.GetFiles(target, "*", SearchOption.AllDirectories).Sum(file => new FileInfo(file).Length));
            Assert.True(File.Exists(Path.Combine(target, "maps", "harbour.txt")));
            unzip.Close();
        }

        [Fact]
        public void RemoveDeletesTheFilesOnlyWhenAsked()
        {
            Record kept = Add("fileid=1");
            Record deleted = Add("fileid=2");
            Pump(() => kept.State == Record.DownloadState.dsFinished && deleted.State == Record.DownloadState.dsFinished);
            string keptFile = kept.GetRunFilePath();
            string deletedFile = deleted.GetRunFilePath();

            // Removing with false keeps the downloaded file.
            queue.Remove(kept, false);
            // This overload, given 2 and true, removes the fileid=2 record and deletes its file.
            queue.Remove(2, true);

            Assert.Empty(queue.Records);
            Assert.Null(kept.Preorder);
            Assert.True(File.Exists(keptFile));
            Assert.False(File.Exists(deletedFile));
            // Once removed, the same file id can be queued again, and it appears as the only
            // record.
            Add("fileid=1");
            Assert.Single(queue.Records);
        }

        [Fact]
        public void LicensedDownloadWaitsForTheEula()
        {
            // File 3 stops in dsPendingEULA with its licence text in InstallEULA. Only AcceptEULA
            // lets the download go on.
            Record record = Add("fileid=3");
            Pump(() => record.State == Record.DownloadState.dsPendingEULA);
            Assert.Equal("You may play this game; you may not sell it.", record.InstallEULA);

            record.AcceptEULA();
            Pump(() => record.State == Record.DownloadState.dsFinished);
        }

        [Fact]
        public void PreorderIsRefusedAccess()
        {
            // File 4 fails with stateFinalError_NoPreorderAccess before any byte is received. Its
            // Preorder still reports WaitingForKey and the availability date.
            Record record = Add("fileid=4");
            Pump(() => record.State == Record.DownloadState.dsError);
            Assert.True(record.IsPreorder);
            Assert.Equal(Record.DetailedStateEnum.stateFinalError_NoPreorderAccess, record.DetailedState);
            Assert.Equal(PreorderInfo.StateEnum.WaitingForKey, record.Preorder.State);
            Assert.Equal(new DateTime(2031, 6, 1), record.Preorder.DateAvailable);
            Assert.Equal(0ul, record.BytesReceived);
        }

        [Fact]
        public void PspFileIsCopiedToTheMemoryStickFolder()
        {
            // File 5, saved as save.bin, is classed as PSP_SAVEGAME, and TransferToPSP copies it
            // under PSP/PSP/SAVEDATA in the base directory.
            Record record = Add("fileid=5&realfilename=save.bin");
            Pump(() => record.State == Record.DownloadState.dsFinished);
            Assert.Equal(Record.PSPTypesEnum.PSP_SAVEGAME, record.PSPFileType);

            record.TransferToPSP();

            string copy = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PSP", "PSP", "SAVEDATA", "save.bin");
            Assert.Equal(Served("readme.txt"), File.ReadAllBytes(copy));
            // The copy lands in the base directory rather than the temporary folder, so it is
            // removed here.
            File.Delete(copy);
        }

        [Fact]
        public void DiskSpaceMustExceedTheFileSize()
        {
            ulong free;
            // folder + "/.." is the temp directory, which exists even before folder is made. The
            // call also fills free with the space available there.
            Assert.True(Queue.IsDiskSpaceAvailable(Add("fileid=1&filesize=1000"), folder + "/..", out free));
            Assert.True(free > 1000);
            // The size asked for is one byte more than the space just measured, so it must be
            // refused.
            Assert.False(Queue.IsDiskSpaceAvailable(Add("fileid=2&filesize=" + (free + 1)), folder + "/..", out free));
        }

        [Fact]
        public void EachUserSeesOnlyTheirOwnDownloads()
        {
            Record mine = Add("fileid=1");
            // The same link queued for user 2 makes a separate record that user 1 does not see.
            Assert.True(Queue.Add(Queue.Parse("comrade://download/?fileid=1"), 2));
            Assert.Same(mine, Assert.Single(queue.Records));
            try
            {
                // Changing UserId changes which records Records shows. The finally block restores
                // user 1 so that Dispose and later tests work on user 1's records.
                Queue.UserId = 2;
                Assert.NotSame(mine, Assert.Single(queue.Records));
                Assert.Null(mine.Preorder);
            }
            finally
            {
                Queue.UserId = 1;
            }
        }
    }
}
