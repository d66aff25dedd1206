namespace BelbeTia.Downloader
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The engine's way back to the Queue that created it: each change of a record is handed to that Queue, on the
    /// thread that pumps CDownloadQueue.Update. The Queue is held weakly so that it can still be collected.
    /// </summary>
    internal unsafe struct PostWindow
    {
        private IntPtr _queue;

        internal enum Message
        {
            State,
            DetailedState,
            FileInfo,
            Progress,
            Complete,
            Preorder,
            Disposed,
        }

        internal static PostWindow* Create(Queue queue)
        {
            PostWindow* postWindow = (PostWindow*)Marshal.AllocHGlobal(sizeof(PostWindow));
            postWindow->_queue = GCHandle.ToIntPtr(GCHandle.Alloc(queue, GCHandleType.Weak));
            return postWindow;
        }

        internal static void Free(PostWindow* postWindow)
        {
            GCHandle.FromIntPtr(postWindow->_queue).Free();
            Marshal.FreeHGlobal((IntPtr)postWindow);
        }

        internal void Post(Message message, CDownloadRecord* pDL, int value)
        {
            Queue queue = (Queue)GCHandle.FromIntPtr(_queue).Target;
            if (queue != null)
                queue.OnPost(message, pDL, value);
        }
    }
}
