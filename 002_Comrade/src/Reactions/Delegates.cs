namespace Comrade.Reactions
{
    // Patching/UpdateLib
    public delegate void DownloadNoticeDelegate(int fileID);
}
