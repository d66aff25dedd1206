namespace BelbeTia.Downloader
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.InteropServices;
    using Microsoft.Win32;

    /// <summary>
    /// The download engine: the current user's records, loaded from the requests under KeySubscription, one
    /// download at a time on a worker thread, and the pump (Update) that starts the next download and tells the
    /// Queue, through its PostWindow, what changed.
    /// </summary>
    public unsafe struct CDownloadQueue
    {
        private static readonly char* _keySoftware = (char*)Marshal.StringToHGlobalUni(@"Software\BelbeTia\Downloader");
        private static readonly char* _keySubscription = (char*)Marshal.StringToHGlobalUni(@"Software\BelbeTia\Downloader\Subscription");
        private static int _lastId;
        private IntPtr _records;
        private PostWindow* _postWindow;
        private bool _suspended;

        /// <summary>
        /// The engine last created, to which DownloaderControl.Start posts.
        /// </summary>
        internal static CDownloadQueue* Current;

        internal int Id;

        public static char* KeySoftware() { return _keySoftware; }

        public static char* KeySubscription() { return _keySubscription; }

        private List<IntPtr> Records
        {
            get { return (List<IntPtr>)GCHandle.FromIntPtr(_records).Target; }
        }

        internal static CDownloadQueue* Create(PostWindow* postWindow)
        {
            CDownloadQueue* queue = (CDownloadQueue*)Marshal.AllocHGlobal(sizeof(CDownloadQueue));
            queue->_records = GCHandle.ToIntPtr(GCHandle.Alloc(new List<IntPtr>()));
            queue->_postWindow = postWindow;
            queue->_suspended = false;
            queue->Id = ++_lastId;
            return Current = queue;
        }

        /// <summary>
        /// Stops the downloads and frees the engine; the requests stay in the registry for the next run.
        /// </summary>
        internal static void Release(CDownloadQueue* queue)
        {
            while (queue->Size() > 0)
                queue->Drop(queue->Item(0));
            GCHandle.FromIntPtr(queue->_records).Free();
            if (Current == queue)
                Current = null;
            Marshal.FreeHGlobal((IntPtr)queue);
        }

        internal bool IsSuspended() { return _suspended; }

        internal void SetIsSuspended(bool suspended)
        {
            _suspended = suspended;
            foreach (IntPtr pDL in Records)
            {
                if (suspended && ((CDownloadRecord*)pDL)->Job.IsRunning)
                    ((CDownloadRecord*)pDL)->Job.Halt();
            }
        }

        internal bool IsDownloading(bool checkLoading)
        {
            return GetStateCount(CDownloadRecord.DownloadState.active) > 0 || (checkLoading && GetStateCount(CDownloadRecord.DownloadState.loading) > 0);
        }

        /// <summary>
        /// Loads the requests of the user, keeping the records already loaded; the records of another user leave.
        /// </summary>
        internal void InitList(CServiceReport* serviceReport, CUpdateItemInfo* info, int pauseAll, int userId)
        {
            List<IntPtr> records = Records;
            for (int i = records.Count - 1; i >= 0; i--)
            {
                if (((CDownloadRecord*)records[i])->Job.GetInt("userId", 0) != userId)
                    Drop((CDownloadRecord*)records[i]);
            }
            string root = new string(KeySubscription());
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(root))
            {
                foreach (string name in key.GetSubKeyNames())
                {
                    string keyName = root + @"\" + name;
                    if (records.Exists(pDL => ((CDownloadRecord*)pDL)->Job.KeyName == keyName))
                        continue;
                    DownloadJob job = new DownloadJob(keyName);
                    if (job.GetInt("userId", 0) != userId)
                        continue;
                    if (pauseAll != 0)
                        job.Set("Paused", 1);
                    records.Add((IntPtr)CDownloadRecord.Create(job));
                }
            }
        }

        internal int Size() { return Records.Count; }

        internal CDownloadRecord* Item(int index) { return (CDownloadRecord*)Records[index]; }

        /// <summary>
        /// Takes the record out of the list; it stays allocated (Erase frees it).
        /// </summary>
        internal void Remove(CDownloadRecord* pDL)
        {
            Records.Remove((IntPtr)pDL);
        }

        internal int GetStateCount(CDownloadRecord.DownloadState state)
        {
            return Records.FindAll(pDL => ((CDownloadRecord*)pDL)->Job.MainState == state).Count;
        }

        internal int ContainsSubscriberRecord()
        {
            return Records.Exists(pDL => ((CDownloadRecord*)pDL)->Job.GetInt("Subscriber", 0) == 1) ? 1 : 0;
        }

        /// <summary>
        /// The program's own update comes through its update check, not through this queue, so there is never a
        /// finished update record to recycle.
        /// </summary>
        internal CDownloadRecord* GetUpdateRecord() { return null; }

        /// <summary>
        /// The requests live in the per-user registry key on every version of Windows: nothing to move.
        /// </summary>
        internal void MigrateVistaDownloads() { }

        internal void RemoveAll()
        {
            while (Size() > 0)
                Erase(Item(0), false);
        }

        /// <summary>
        /// Removes the download for good: its request leaves the registry and, when asked, its file the disk. A file
        /// that cannot be deleted (in use) keeps the download, stopped with the error FileDelete.
        /// </summary>
        internal void Erase(CDownloadRecord* pDL, bool deleteFiles)
        {
            DownloadJob job = pDL->Job;
            try
            {
                if (deleteFiles)
                    job.DeleteFile();
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                job.SetState(CDownloadRecord.DownloadState.error, InternalState.finalerror_filedelete);
                return;
            }
            Drop(pDL);
            Registry.CurrentUser.DeleteSubKeyTree(job.KeyName, false);
        }

        /// <summary>
        /// Stops the record, tells the Queue that it is gone and frees it.
        /// </summary>
        private void Drop(CDownloadRecord* pDL)
        {
            pDL->Job.Stop();
            _postWindow->Post(PostWindow.Message.Disposed, pDL, 0);
            Remove(pDL);
            CDownloadRecord.Free(pDL);
        }

        /// <summary>
        /// The pump: starts the first waiting download when none runs, and posts each change of a record.
        /// </summary>
        internal void Update()
        {
            List<IntPtr> records = Records;
            bool running = records.Exists(pDL => ((CDownloadRecord*)pDL)->Job.IsRunning);
            for (int i = 0; i < records.Count; i++)
            {
                CDownloadRecord* pDL = (CDownloadRecord*)records[i];
                DownloadJob job = pDL->Job;
                if (!running && !_suspended && job.State == CDownloadRecord.DownloadState.pending && !job.Paused && !job.Retrying)
                {
                    job.Start();
                    running = true;
                }
                if (job.Detailed == InternalState.loading_done && !job.IsRunning)
                    _postWindow->Post(PostWindow.Message.Complete, pDL, 0);
                if (job.InfoVersion != job.PostedInfo)
                {
                    job.PostedInfo = job.InfoVersion;
                    _postWindow->Post(PostWindow.Message.FileInfo, pDL, 0);
                    if (job.IsPreorder)
                        _postWindow->Post(PostWindow.Message.Preorder, pDL, (int)CPreorder.Notify.DateAvailableChanged);
                }
                if (job.Received != job.PostedReceived)
                {
                    job.PostedReceived = job.Received;
                    _postWindow->Post(PostWindow.Message.Progress, pDL, 0);
                }
                if (job.Detailed != job.PostedDetailed)
                {
                    job.PostedDetailed = job.Detailed;
                    _postWindow->Post(PostWindow.Message.DetailedState, pDL, 0);
                }
                if (job.MainState != job.PostedState)
                {
                    job.PostedState = job.MainState;
                    _postWindow->Post(PostWindow.Message.State, pDL, 0);
                }
                if (job.PreorderState != job.PostedPreorder)
                {
                    job.PostedPreorder = job.PreorderState;
                    _postWindow->Post(PostWindow.Message.Preorder, pDL, (int)CPreorder.Notify.StateChanged);
                }
            }
        }
    }
}
