namespace BelbeTia.Downloader
{
    using System.ComponentModel;
    using System.IO.Compression;
    using System.Linq;
    using System.Runtime.InteropServices;

    // The half of FileOperationUnzip that runs the unzip thread.
    public partial class FileOperationUnzip
    {
        public FileOperationUnzip(Record record) : base(record)
        {
            _progressDelegate = ProgressUpdate;
            _completeDelegate = CompleteUpdate;
            Completed += delegate
            {
                _isAsyncStarted = false;
                _currentState = State.Done;
            };
        }

        // the size of the files in the zip once unzipped
        public static ulong GetUncompressedSize(string zipFile)
        {
            using (ZipArchive zip = ZipFile.OpenRead(zipFile))
            {
                return (ulong)zip.Entries.Sum(entry => entry.Length);
            }
        }

        // unzips on the unzip thread; progress and completion come back on the caller's context
        public unsafe override void StartAsync()
        {
            _asyncOperation = AsyncOperationManager.CreateOperation(null);
            _isAsyncStarted = true;
            _currentState = State.Working;
            _handle = GCHandle.Alloc(this, GCHandleType.Weak);
            CUnzipThread.Start(_inFile, _outDirectory, _handle, out _unzipThread);
        }

        // unzips and waits for the end
        public unsafe override bool Start()
        {
            StartAsync();
            CUnzipThread.Wait(_unzipThread);
            return Module1.UnzipThreadGetResult(_unzipThread) != 0;
        }

        public unsafe override void Cancel()
        {
            _cancelled = true;
            if (_unzipThread != null)
            {
                _unzipThread->Cancel = 1;
            }
        }

        public unsafe override void Close()
        {
            if (_unzipThread != null)
            {
                CUnzipThread.Free(_unzipThread);
                _unzipThread = null;
            }
            if (_handle.IsAllocated)
            {
                _handle.Free();
            }
        }
    }
}
