namespace Comrade.Reactions
{
    // Patching/UpdateLib
    public delegate void DownloadNoticeDelegate(int fileID);
    /// <summary>
    /// Acts on a patch notice: the program goes to the patch of its game.
    /// </summary>
    public delegate void ActivatePatchNoticeDelegate(BelbeTia.Services.PatchInfo patchInfo);
}
