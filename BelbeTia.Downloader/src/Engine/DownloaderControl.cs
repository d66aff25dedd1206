/*
 * Bridges Record and a download record's job: every function takes a CDownloadRecord pointer and
 * reads or writes pDL->Job, through a typed property, a named value (GetString or GetInt, then
 * Set) or a state change. None of the record functions checks its record pointer for null, so
 * callers must pass a live record. Start and InternalSetPaused work together: a start message for
 * a pending record clears its Paused value and marks it resume-pending, which is how a queued
 * download is let go.
 */
namespace BelbeTia.Downloader
{
    using System;

    /// <summary>
    /// The engine's functions that Record calls on one CDownloadRecord.
    /// </summary>
    internal static unsafe class DownloaderControl
    {
        /// <summary>The message that asks the downloader to start the record it carries (WM_APP + 14).</summary>
        internal const int WM_STARTDOWNLOAD = 0x800E;

        internal static int GetState(CDownloadRecord* pDL) { return (int)pDL->Job.MainState; }

        internal static int GetDetailedState(CDownloadRecord* pDL) { return (int)pDL->Job.Detailed; }

        /// <summary>
        /// With a detailed state, both states go to Job.SetState in one call; the overload below
        /// passes only the main state.
        /// </summary>
        internal static void SetState(CDownloadRecord* pDL, CDownloadRecord.DownloadState state, InternalState detailed) { pDL->Job.SetState(state, detailed); }

        internal static void SetState(CDownloadRecord* pDL, CDownloadRecord.DownloadState state) { pDL->Job.SetState(state); }

        internal static void SetDetailedState(CDownloadRecord* pDL, InternalState detailed) { pDL->Job.SetDetailed(detailed); }

        /// <summary>
        /// Reloads the job's file information through Job.Load.
        /// </summary>
        internal static void UpdateFileInfo(CDownloadRecord* pDL) { pDL->Job.Load(); }

        /// <summary>
        /// Named values: strings go through GetString and Set, numbers through GetInt with a
        /// fallback used when the value is absent.
        /// </summary>
        internal static string GetString(CDownloadRecord* pDL, string name) { return pDL->Job.GetString(name); }

        internal static void SetString(CDownloadRecord* pDL, string name, string value) { pDL->Job.Set(name, value); }

        internal static int GetDWord(CDownloadRecord* pDL, string name, int defaultValue) { return pDL->Job.GetInt(name, defaultValue); }

        internal static string GetFilename(CDownloadRecord* pDL) { return pDL->Job.Filename; }

        /// <summary>
        /// The unsigned id is cast to int before it is stored under BelbeTiaID.
        /// </summary>
        internal static void SetBelbeTiaID(CDownloadRecord* pDL, uint id) { pDL->Job.Set("BelbeTiaID", (int)id); }

        internal static ulong GetBytesReceived(CDownloadRecord* pDL) { return (ulong)pDL->Job.Received; }

        internal static ulong GetBytesTotal(CDownloadRecord* pDL) { return pDL->Job.Size; }

        /// <summary>
        /// A record with no NibId value reads as 0.
        /// </summary>
        internal static int GetNibID(CDownloadRecord* pDL) { return pDL->Job.GetInt("NibId", 0); }

        internal static uint GetDataRate(CDownloadRecord* pDL) { return pDL->Job.Rate; }

        // The file service serves every request at once: there is no line to wait in.
        internal static int GetWaitInLinePosition(CDownloadRecord* pDL) { return 0; }

        internal static int GetWaitInLineLength(CDownloadRecord* pDL) { return 0; }

        internal static int GetWaitInLineTimeEstimate(CDownloadRecord* pDL) { return 0; }

        internal static int GetInternalBusy(CDownloadRecord* pDL)
        {
            CDownloadRecord.DownloadState state = pDL->Job.State;
            // Busy only while the job's State is active, loading or preorder; pending and every
            // other state give 0, so a queued download is not busy.
            return state == CDownloadRecord.DownloadState.active || state == CDownloadRecord.DownloadState.loading || state == CDownloadRecord.DownloadState.preorder ? 1 : 0;
        }

        /// <summary>
        /// A download paused while it ran stays active, waiting in place, until it finishes, fails or is removed.
        /// </summary>
        internal static int GetInternalDlActive(CDownloadRecord* pDL)
        {
            DownloadJob job = pDL->Job;
            // Either detailed state keeps the record active even when IsRunning is false; for
            // example, a pending record whose pause Start has cleared reads
            // download_resume_pending and so returns 1.
            return job.IsRunning || job.Detailed == InternalState.download_pause_active || job.Detailed == InternalState.download_resume_pending ? 1 : 0;
        }

        internal static byte GetInternalPaused(CDownloadRecord* pDL) { return (byte)(pDL->Job.Paused ? 1 : 0); }

        internal static void InternalSetPaused(CDownloadRecord* pDL, int paused)
        {
            DownloadJob job = pDL->Job;
            // The Paused value is written before either branch, so it changes even when the state
            // does not.
            job.Set("Paused", paused);
            // A nonzero flag halts the job whatever its state. Zero changes only a pending job's
            // detailed state, to download_resume_pending, and leaves running or finished jobs as
            // they are.
            if (paused != 0)
                job.Halt();
            else if (job.State == CDownloadRecord.DownloadState.pending)
                job.SetDetailed(InternalState.download_resume_pending);
        }

        internal static int GetInternalPreorderValid(CDownloadRecord* pDL) { return pDL->Job.IsPreorder ? 1 : 0; }

        internal static int GetInternalSubscriber(CDownloadRecord* pDL) { return pDL->Job.GetInt("Subscriber", 0); }

        internal static void InternalSetSubscriber(CDownloadRecord* pDL, int subscriber) { pDL->Job.Set("Subscriber", subscriber); }

        internal static int GetInternalAutodownload(CDownloadRecord* pDL) { return pDL->Job.GetInt("AutoDownload", 0); }

        internal static void InternalSetAutoDownload(CDownloadRecord* pDL) { pDL->Job.Set("AutoDownload", 1); }

        internal static int GetInternalErase(CDownloadRecord* pDL) { return pDL->Job.GetInt("Erase", 0); }

        /// <summary>
        /// PSPType defaults to -1 when absent, meaning not a PSP file; any type of 0 or above, 0
        /// included, gives 1.
        /// </summary>
        internal static int GetInternalPSP(CDownloadRecord* pDL) { return pDL->Job.GetInt("PSPType", -1) >= 0 ? 1 : 0; }

        internal static int GetInternalPSPType(CDownloadRecord* pDL) { return pDL->Job.GetInt("PSPType", -1); }

        internal static void InternalSetAcceptedEULA(CDownloadRecord* pDL) { pDL->Job.Set("EULAAccepted", 1); }

        /// <summary>
        /// The current queue may be null; GetDownloadID turns null into id 0, which Start then
        /// refuses.
        /// </summary>
        internal static CDownloadQueue* GetDownloadPtr() { return CDownloadQueue.Current; }

        internal static int GetDownloadID(CDownloadQueue* queue) { return queue == null ? 0 : queue->Id; }

        /// <summary>
        /// Posts a message to the downloader with the given id; WM_STARTDOWNLOAD lets the record it carries (wParam)
        /// start as soon as the queue is free.
        /// </summary>
        internal static int Start(CDownloadRecord* pDL, int downloadId, int message, CDownloadRecord* wParam, int lParam)
        {
            // Accepts only a nonzero downloader id, the WM_STARTDOWNLOAD message and a carried
            // record that is pending; otherwise nothing changes and 0 is returned. Because ||
            // short-circuits, wParam is dereferenced only after the first two checks pass.
            if (downloadId == 0 || message != WM_STARTDOWNLOAD || wParam->Job.State != CDownloadRecord.DownloadState.pending)
                return 0;
            // Clearing the pause on a pending record sets it to download_resume_pending (see
            // InternalSetPaused); the record acted on is wParam, not pDL.
            InternalSetPaused(wParam, 0);
            return 1;
        }

        /// <summary>
        /// Any nonzero deleteFiles asks Cancel to delete the files too; Cancel's result comes back
        /// as 1 or 0.
        /// </summary>
        internal static int InternalCancel(CDownloadRecord* pDL, int deleteFiles) { return pDL->Job.Cancel(deleteFiles != 0) ? 1 : 0; }

        internal static int InternalRetryFileOp(CDownloadRecord* pDL) { return pDL->Job.Retry() ? 1 : 0; }
    }
}
