namespace BelbeTia.Downloader
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The pre-order part of a CDownloadRecord (at byte offset 8). It names the same DownloadJob as its record;
    /// Module1's Preorder* functions work on it.
    /// </summary>
    public struct CPreorder
    {
        private IntPtr _job;

        internal CPreorder(IntPtr job)
        {
            _job = job;
        }

        public enum Notify
        {
            StateChanged,
            DateAvailableChanged,
            NextCheckTimeChanged,
            PercentDecryptedChanged,
        }

        internal DownloadJob Job
        {
            get { return (DownloadJob)GCHandle.FromIntPtr(_job).Target; }
        }
    }
}
