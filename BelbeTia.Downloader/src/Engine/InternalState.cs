namespace BelbeTia.Downloader
{
    /// <summary>
    /// The engine's detailed state of a record. The numbers are those of Record.DetailedStateEnum, which is cast to
    /// and from this enum; only the states the engine sets itself are named here.
    /// </summary>
    internal enum InternalState
    {
        load = 0,
        initialize_disk = 3,
        download_active = 7,
        download_pause_active = 9,
        download_resume_pending = 10,
        download_complete = 11,
        download_canceled = 14,
        /// <summary>The file is in and checked; the post-download information is still to be written (Finish).</summary>
        loading_done = 15,
        initialize_retrievingfileinfo = 16,
        error_badurl = 21,
        error_hostlookupfailed = 25,
        error_connectfailed = 27,
        error_unauthorized = 30,
        error_forbidden = 31,
        error_filenotfound = 32,
        error_servererror = 33,
        error_filewritefailed = 34,
        finalerror_wrongfilesize = 40,
        finalerror_badhash = 42,
        finalerror_failedinit = 45,
        finalerror_nofilesize = 46,
        finalerror_unexpectederror = 47,
        finalerror_nopreorderaccess = 56,
        finalerror_nopreorderconnect = 57,
        finalerror_filedelete = 61,
        /// <summary>The file could not be written during the transfer; the record waits for the folder check and Retry.</summary>
        retrying = 64,
        /// <summary>The file could not be written before the transfer began; the record waits as retrying does.</summary>
        predownload_retrying = 65,
    }
}
