namespace BelbeTia.Downloader
{
    // Parts of the engine that the wrappers hold a pointer to but never call: the download service report and the
    // self-update item (both only handed to CDownloadQueue.InitList), the file helper thread and the PSP transfer
    // callback. The engine needs none of them, so the pointers stay null.

    internal struct CServiceReport
    {
    }

    internal struct CUpdateItemInfo
    {
    }

    internal struct CFileHelperThread
    {
    }

    internal struct PSPCallback
    {
    }
}
