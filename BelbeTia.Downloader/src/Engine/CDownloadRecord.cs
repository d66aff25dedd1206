namespace BelbeTia.Downloader
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// One download of the engine. It lives in unmanaged memory so that the wrappers can hold its address; its
    /// managed half (values, states, worker thread) is the DownloadJob that its handle names. The CPreorder sits at
    /// byte offset 8, where PreorderInfo looks for it.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public unsafe struct CDownloadRecord
    {
        [FieldOffset(0)]
        private IntPtr _job;
        [FieldOffset(8)]
        private CPreorder _preorder;

        /// <summary>
        /// The numbers are those of Record.DownloadState.
        /// </summary>
        public enum DownloadState
        {
            pending = 0,
            active = 1,
            downloaded = 2,
            error = 3,
            preorder = 4,
            loading = 5,
            pendingEULA = 6,
        }

        internal DownloadJob Job
        {
            get { return (DownloadJob)GCHandle.FromIntPtr(_job).Target; }
        }

        internal static CDownloadRecord* Create(DownloadJob job)
        {
            CDownloadRecord* pDL = (CDownloadRecord*)Marshal.AllocHGlobal(sizeof(CDownloadRecord));
            pDL->_job = GCHandle.ToIntPtr(GCHandle.Alloc(job));
            pDL->_preorder = new CPreorder(pDL->_job);
            return pDL;
        }

        internal static void Free(CDownloadRecord* pDL)
        {
            GCHandle.FromIntPtr(pDL->_job).Free();
            Marshal.FreeHGlobal((IntPtr)pDL);
        }

        // The engine keeps no NIB (install) requests of its own, so none is ever pending and nothing needs
        // uninstalling; it runs no plug-ins after a download either.
        internal int IsNIBPending() { return 0; }

        internal int NeedsUninstall() { return 0; }

        internal int IsPluginRequestPending() { return 0; }

        internal void PluginRun() { }

        internal ulong GetByteSize() { return Job.Size; }

        internal void CancelRequested(int cancel)
        {
            if (cancel != 0)
                Job.Stop();
        }

        internal InternalState GetDLState() { return Job.Detailed; }

        internal void Finish() { Job.Finish(); }

        internal void SetDLState(DownloadState state) { Job.SetState(state); }
    }
}
