namespace BelbeTia.Downloader
{
    using System;
    using System.Threading;

    /// <summary>
    /// The engine's functions on the pre-order part of a record (CPreorder) and on an unzip thread (CUnzipThread).
    /// </summary>
    internal static unsafe class Module1
    {
        /// <summary>
        /// The context that pre-order notifications are handed to: that of the thread that asks (the UI thread).
        /// </summary>
        internal static SynchronizationContext GetDispatcher() { return SynchronizationContext.Current; }

        internal static SynchronizationContext GetNotifySink(SynchronizationContext dispatcher) { return dispatcher; }

        internal static void PreorderSetNotifySink(CPreorder* preorder, SynchronizationContext sink) { preorder->Job.PreorderSink = sink; }

        internal static int PreorderGetState(CPreorder* preorder) { return preorder->Job.PreorderState; }

        /// <summary>
        /// The file service sends a file in the clear once the pre-order service grants access, so the file counts as
        /// decrypted when it is in.
        /// </summary>
        internal static int PreorderGetPercentDecrypted(CPreorder* preorder) { return preorder->Job.PreorderState == (int)PreorderInfo.StateEnum.done ? 100 : 0; }

        internal static DateTime PreorderGetDateAvailable(CPreorder* preorder) { return preorder->Job.DateAvailable; }

        /// <summary>
        /// Minutes until the file becomes available.
        /// </summary>
        internal static int PreorderGetNextCheckMinutes(CPreorder* preorder)
        {
            return (int)Math.Max(0, Math.Ceiling((preorder->Job.DateAvailable - DateTime.Now).TotalMinutes));
        }

        /// <summary>
        /// Asks the pre-order service again: a refused or failed pre-order goes back into the queue.
        /// </summary>
        internal static void PreorderCheckNow(CPreorder* preorder) { preorder->Job.Retry(); }

        internal static int UnzipThreadGetPercent(CUnzipThread* unzipThread) { return unzipThread == null ? 0 : unzipThread->Percent; }

        internal static int UnzipThreadGetResult(CUnzipThread* unzipThread) { return unzipThread == null ? 0 : unzipThread->Result; }
    }
}
