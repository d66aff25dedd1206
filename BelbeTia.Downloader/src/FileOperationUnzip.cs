/*
 * Wraps a native unzip worker in the FileOperation async pattern. Init stores the source file and
 * target directory. PercentUpdated and ZipCompleted post progress and completion through
 * _asyncOperation. ProgressUpdate and CompleteUpdate receive those posts and raise the events on
 * the captured context. Both dispose paths end in Close.
 */
namespace BelbeTia.Downloader
{
    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.Threading;

    public partial class FileOperationUnzip : FileOperation, IDisposable
    {
        private string _inFile;
        private string _outDirectory;
        private unsafe CUnzipThread* _unzipThread;
        private GCHandle _handle;
        private bool _cancelled;
        private SendOrPostCallback _progressDelegate;
        private SendOrPostCallback _completeDelegate;

        ~FileOperationUnzip()
        {
            Dispose(false);
        }

        private void ReleaseManaged() { ReleaseUnmanaged(); }

        private void ReleaseUnmanaged()
        {
            Close();
        }

        public void Init(string inFile, string outDirectory)
        {
            _inFile = inFile;
            _outDirectory = outDirectory;
        }

        public override void CancelAsync()
        {
            Cancel();
        }

        public unsafe override int PercentComplete
        {
            get {
                return Module1.UnzipThreadGetPercent(_unzipThread);
            }
        }

        public string OutDirectory {
            get {
                return _outDirectory;
            }
        }

        public unsafe void PercentUpdated()
        {
            // The percentage is read now and packed into the event args, so handlers get the value
            // from posting time, not from when they run.
            _asyncOperation.Post(_progressDelegate, new ProgressChangedEventArgs(Module1.UnzipThreadGetPercent(_unzipThread), null));
        }

        public unsafe void ZipCompleted()
        {
            // A native result of 0 counts as failure, and an error already recorded is kept rather
            // than replaced by the generic one.
            if (Module1.UnzipThreadGetResult(_unzipThread) == 0 && _error == null)
            {
                _error = new ApplicationException("Unzip Error");
            }
            // PostOperationCompleted ends the AsyncOperation, so no Post may follow this call.
            _asyncOperation.PostOperationCompleted(_completeDelegate, new AsyncCompletedEventArgs(_error, _cancelled, null));
        }

        private void ProgressUpdate(object e)
        {
            ProgressChangedEventArgs pce = (ProgressChangedEventArgs)e;
            raise_ProgressChanged(this, pce);
            // Also signals PercentComplete so bound views re-read the property, which queries the
            // native thread again.
            OnPropertyChanged("PercentComplete");
        }

        private void CompleteUpdate(object e)
        {
            AsyncCompletedEventArgs ace = (AsyncCompletedEventArgs)e;
            raise_Completed(this, ace);
        }

        /// <summary>
        /// Both branches reach Close through ReleaseManaged or ReleaseUnmanaged, so the flag
        /// changes only the path, not the work done.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                ReleaseManaged();
            }
            else
            {
                ReleaseUnmanaged();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
