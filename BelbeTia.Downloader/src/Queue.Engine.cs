/*
 * Builds the engine for a Queue and tears it down again, relays the engine's messages to the
 * matching Record, and provides helpers for the disk, the registry and the log. The constructor
 * wires a PostWindow to this Queue and hands it to CDownloadQueue.Create. From then on the engine
 * reports each record change through PostWindow.Post, which lands in OnPost. shutdown advances one
 * step per call toward ShutdownState.shutdown, and ReleaseUnmanaged frees the engine and the post
 * window together.
 */
namespace BelbeTia.Downloader
{
    using System;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using Microsoft.Win32;

    // The half of Queue that creates and releases the engine, answers its messages and keeps its log.
    public partial class Queue
    {
        /// <summary>
        /// Static, so appends to the download log from any thread are serialized.
        /// </summary>
        private static readonly object _logLock = new object();

        /// <summary>
        /// The order matters: the post window must exist before CDownloadQueue.Create, which takes
        /// it, and InitList runs only once the engine exists.
        /// </summary>
        private unsafe Queue()
        {
            this._records = new ObservableCollection<Record>();
            this._postWindow = PostWindow.Create(this);
            this._downloadQueue = CDownloadQueue.Create(this._postWindow);
            this.InitList();
        }

        ~Queue()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// True while the queue holds downloads that are running or waiting to run.
        /// </summary>
        public static unsafe bool WorkToBeDone
        {
            get
            {
                // The instance is read once into a local so that the null check and both uses see
                // the same Queue.
                Queue instance = currentInstance;
                // No instance gives false; otherwise work remains while the engine is downloading
                // or at least one record is pending.
                return instance != null && (instance._downloadQueue->IsDownloading(true) || instance.GetStateCount(CDownloadRecord.DownloadState.pending) > 0);
            }
        }

        /// <summary>
        /// True when the user already has a request for the file under the subscription key.
        /// </summary>
        private static unsafe bool DuplicateDownload(string fileId, int userId)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(new string(CDownloadQueue.KeySubscription())))
            {
                // A missing subscription key means no earlier request exists.
                if (key == null)
                {
                    return false;
                }
                // Each subkey is one request, and a match needs both its FileId string and its
                // userId.
                foreach (string name in key.GetSubKeyNames())
                {
                    using (RegistryKey request = key.OpenSubKey(name))
                    {
                        // int.Equals(object) is true only for a boxed int of the same value, so a
                        // userId stored as a string such as "5" never matches 5.
                        if (request != null && fileId == request.GetValue("FileId") as string && userId.Equals(request.GetValue("userId")))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// One step of the shutdown per Think: stop the downloads (they go on at the next start), wait until none
        /// runs, then done.
        /// </summary>
        private unsafe void shutdown()
        {
            // Each call takes at most one step. startshutdown suspends the engine;
            // cancelingRecords polls until nothing downloads; cancelingThread then moves to
            // shutdown. Reaching shutdown from startshutdown therefore takes at least three calls,
            // and any other state does nothing.
            switch (_shutdownState)
            {
                case ShutdownState.startshutdown:
                    this._downloadQueue->SetIsSuspended(true);
                    _shutdownState = ShutdownState.cancelingRecords;
                    break;
                case ShutdownState.cancelingRecords:
                    if (!this._downloadQueue->IsDownloading(true))
                    {
                        _shutdownState = ShutdownState.cancelingThread;
                    }
                    break;
                case ShutdownState.cancelingThread:
                    _shutdownState = ShutdownState.shutdown;
                    break;
            }
        }

        private unsafe void RecycleFinishedFile(CDownloadRecord* pDL)
        {
            // This method and RemoveInternal differ only in the flag passed to Erase.
            this._downloadQueue->Erase(pDL, true);
        }

        private unsafe void RemoveInternal(CDownloadRecord* pDL)
        {
            this._downloadQueue->Erase(pDL, false);
        }

        private unsafe void ReleaseUnmanaged()
        {
            // A null engine means the release already ran, so a second call does nothing.
            if (this._downloadQueue != null)
            {
                // The engine was given the post window at creation, so it is released before the
                // post window is freed.
                CDownloadQueue.Release(this._downloadQueue);
                PostWindow.Free(this._postWindow);
                this._downloadQueue = null;
                this._postWindow = null;
            }
        }

        /// <summary>
        /// A change of a record, posted by the engine from CDownloadQueue.Update.
        /// </summary>
        internal unsafe void OnPost(PostWindow.Message message, CDownloadRecord* pDL, int value)
        {
            // Complete is handled before the lookup, so it reaches DownloadComplete even when no
            // Record matches the pointer; every other message is dropped in that case.
            if (message == PostWindow.Message.Complete)
            {
                this.DownloadComplete(pDL);
                return;
            }
            Record record = this.LookUpRecord(pDL);
            if (record == null)
            {
                return;
            }
            switch (message)
            {
                case PostWindow.Message.State:
                    record.OnUpdateState(true);
                    break;
                case PostWindow.Message.DetailedState:
                    record.OnUpdateDetailedState();
                    break;
                case PostWindow.Message.FileInfo:
                    record.OnUpdateFileInfo();
                    break;
                case PostWindow.Message.Progress:
                    this.ProgressChanged(pDL);
                    break;
                // With a notify sink (set through Module1.PreorderSetNotifySink), the notification
                // is posted to that context; without one it runs at once on this thread. The
                // lambda captures preorder and value, so later posts cannot change them.
                case PostWindow.Message.Preorder:
                    PreorderInfo preorder = record.Preorder;
                    SynchronizationContext sink = pDL->Job.PreorderSink;
                    if (sink != null)
                    {
                        sink.Post(state => preorder.OnNotify((CPreorder.Notify)value), null);
                    }
                    else
                    {
                        preorder.OnNotify((CPreorder.Notify)value);
                    }
                    break;
                case PostWindow.Message.Disposed:
                    // The record leaves _records before RecordDisposed runs on it.
                    this._records.Remove(record);
                    record.RecordDisposed();
                    break;
            }
        }

        /// <summary>
        /// kernel32's GetDiskFreeSpaceExA, or the framework's DriveInfo of the folder where kernel32 is missing.
        /// </summary>
        private static bool GetDiskFreeSpace(string directory, out ulong bytesFree, out ulong totalBytes, out ulong totalFree)
        {
            try
            {
                // A false result from the native call is returned as is; only a missing DLL or
                // entry point falls back to DriveInfo, and other exceptions propagate.
                return GetDiskFreeSpaceExA(directory, out bytesFree, out totalBytes, out totalFree);
            }
            catch (DllNotFoundException)
            {
            }
            catch (EntryPointNotFoundException)
            {
            }
            string path = Path.GetFullPath(directory);
            // Of the drives whose name is a prefix of the full path, the longest is taken, so a
            // path under C:\ matches C:\. When no drive name matches, Last throws
            // InvalidOperationException.
            DriveInfo drive = DriveInfo.GetDrives().Where(d => path.StartsWith(d.Name, StringComparison.OrdinalIgnoreCase)).OrderBy(d => d.Name.Length).Last();
            bytesFree = (ulong)drive.AvailableFreeSpace;
            totalBytes = (ulong)drive.TotalSize;
            totalFree = (ulong)drive.TotalFreeSpace;
            return true;
        }

        /// <summary>
        /// Writes a line to the download log (DebugPath) when the level is within DebugLevel.
        /// </summary>
        internal static void Log(TraceLevel level, string message)
        {
            // TraceLevel grows from Off (0) to Verbose (4), so a DebugLevel of Warning writes
            // Error and Warning lines but not Info. With no DebugPath, nothing is written.
            if (level <= _debugLevel && _debugPath != null)
            {
                lock (_logLock)
                {
                    // Each line starts with the local time in sortable form (yyyy-MM-ddTHH:mm:ss).
                    File.AppendAllText(_debugPath, DateTime.Now.ToString("s") + " " + message + Environment.NewLine);
                }
            }
        }
    }
}
