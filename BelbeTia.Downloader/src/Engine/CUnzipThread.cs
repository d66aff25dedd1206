namespace BelbeTia.Downloader
{
    using System;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Runtime.InteropServices;
    using System.Threading;

    /// <summary>
    /// A thread that unzips a file into a folder, keeping its percent done and its result (1 = done) here, and
    /// calling its FileOperationUnzip back through a GCHandle as it goes and when it ends.
    /// </summary>
    internal unsafe struct CUnzipThread
    {
        internal int Percent;
        internal int Result;
        internal int Cancel;
        private IntPtr _thread;

        /// <summary>
        /// Starts the thread once unzipThread, the owner's field, holds it, so the owner's callbacks find it.
        /// </summary>
        internal static void Start(string inFile, string outDirectory, GCHandle owner, out CUnzipThread* unzipThread)
        {
            unzipThread = (CUnzipThread*)Marshal.AllocHGlobal(sizeof(CUnzipThread));
            *unzipThread = new CUnzipThread();
            IntPtr self = (IntPtr)unzipThread;
            Thread thread = new Thread(() => Run((CUnzipThread*)self, inFile, outDirectory, (FileOperationUnzip)owner.Target)) { IsBackground = true, Name = "Unzip " + inFile };
            unzipThread->_thread = GCHandle.ToIntPtr(GCHandle.Alloc(thread));
            thread.Start();
        }

        internal static void Wait(CUnzipThread* unzipThread)
        {
            ((Thread)GCHandle.FromIntPtr(unzipThread->_thread).Target).Join();
        }

        /// <summary>
        /// Stops the thread, waits for it and frees it.
        /// </summary>
        internal static void Free(CUnzipThread* unzipThread)
        {
            unzipThread->Cancel = 1;
            Wait(unzipThread);
            GCHandle.FromIntPtr(unzipThread->_thread).Free();
            Marshal.FreeHGlobal((IntPtr)unzipThread);
        }

        private static void Run(CUnzipThread* unzipThread, string inFile, string outDirectory, FileOperationUnzip owner)
        {
            try
            {
                using (ZipArchive zip = ZipFile.OpenRead(inFile))
                {
                    long total = zip.Entries.Sum(entry => entry.Length);
                    long done = 0;
                    foreach (ZipArchiveEntry entry in zip.Entries)
                    {
                        if (unzipThread->Cancel != 0)
                            return;
                        string target = Path.Combine(outDirectory, entry.FullName);
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        if (entry.Name.Length > 0)
                            entry.ExtractToFile(target, true);
                        done += entry.Length;
                        int percent = total == 0 ? 100 : (int)(done * 100 / total);
                        if (percent != unzipThread->Percent)
                        {
                            unzipThread->Percent = percent;
                            owner.PercentUpdated();
                        }
                    }
                }
                unzipThread->Result = 1;
            }
            catch (Exception)
            {
                // Result stays 0: ZipCompleted reports the unzip as failed.
            }
            finally
            {
                owner.ZipCompleted();
            }
        }
    }
}
