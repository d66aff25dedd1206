namespace Comrade
{
    /// <summary>
    /// represents types of download progress
    /// </summary>
    public enum DownloadProgress : int
    {
        /// <summary>
        /// no progress
        /// </summary>
        None = 0,

        /// <summary>
        /// started
        /// </summary>
        FileReserveInitiated = 1,

        /// <summary>
        /// cancelled
        /// </summary>
        FileReserveCancelled = 2,

        /// <summary>
        /// errored
        /// </summary>
        FileReserveErrored = 3,

        /// <summary>
        /// completed
        /// </summary>
        FileReserveCompleted = 4,

        /// <summary>
        /// started
        /// </summary>
        DownloadStarted = 5,

        /// <summary>
        /// cancelled
        /// </summary>
        DownloadCancelled=6,

        /// <summary>
        /// errored
        /// </summary>
        DownloadErrored = 7,

        /// <summary>
        /// completed
        /// </summary>
        DownloadCompeleted = 8,

        /// <summary>
        /// started
        /// </summary>
        PreLoadInitiated = 9,

        /// <summary>
        /// cancelled
        /// </summary>
        PreLoadCancelled = 10,

        /// <summary>
        /// errored
        /// </summary>
        PreLoadErrored = 11,

        /// <summary>
        /// completed
        /// </summary>
        PreLoadCompleted=12,

        /// <summary>
        /// started
        /// </summary>
        InstallStarted = 13,

        /// <summary>
        /// cancelled
        /// </summary>
        InstallCancelled = 14,

        /// <summary>
        /// errored
        /// </summary>
        InstallErrored = 15,

        /// <summary>
        /// completed
        /// </summary>
        InstallCompleted = 16
        
    }

    /// <summary>
    /// represents a download progress event handler
    /// </summary>
    /// <param name="sender">sender</param>
    /// <param name="e">event args</param>
    public delegate void DownloadProgressEventHandler(object sender, DownloadProgressEventArgs e);
}
