using System;
using System.ComponentModel;

namespace BelbeTia.Downloader
{
    #region FileOperation

    //----------------------------------------------------
    // A file operations consists of one or more tasks, such as downloading, updating, mounting, etc.

    //--------------------------------------------------------
    #region FileOperation Base Class

    // base class for file operations
    public abstract class FileOperation : INotifyPropertyChanged
    {
        // asynchronous status state
        public enum State
        {
            /// <summary>
            /// None is the state before any run has begun; Working and Done follow it in that
            /// order.
            /// </summary>
            None = 0,
            Working,
            Done
        };

        // asynchronous completed event handler
        public delegate void AsyncCompleteEventHandler(object sender, AsyncCompletedEventArgs e);

        // asynchronous completed event
        public event AsyncCompleteEventHandler Completed;

        // asynchronous progress event
        public delegate void AsyncProgressEventHandler(object sender, ProgressChangedEventArgs e);

        // asynchronous progress event
        public event AsyncProgressEventHandler ProgressChanged;

        // property changed event
        public virtual event PropertyChangedEventHandler PropertyChanged;

        // title of this file operation
        protected String _title = null;
        public virtual string Title { get { return (_title); } }

        // busy while an asynchronous run is started
        public virtual bool IsBusy { get { return _isAsyncStarted; } }

        // CHeck state of the action
        protected State _currentState = State.None;
        public virtual State CurrentState { get { return _currentState; } }

        // status of this file operation
        protected string _status = null;
        public virtual string Status { get { return (_status); } }

        // percent complete
        protected int _percentComplete = 0;
        public virtual int PercentComplete { get { return _percentComplete; } }

        // Error status.
        protected Exception _error = null;
        public virtual Exception Error { get { return (_error); } }

        // is this an asynchronous operation?
        protected bool _isAsyncStarted = false;

        // record we are associated with
        protected Record _parentRecord = null;
        /// <summary>
        /// The setter raises ParentRecord every time, even when the same record is assigned again.
        /// </summary>
        public Record ParentRecord { get { return (_parentRecord); } set { _parentRecord = value; OnPropertyChanged("ParentRecord"); } }

        // asynchronous operation wrapping tool
        protected AsyncOperation _asyncOperation = null;

        // if started synchronously or asynchronously
        public abstract bool Start();

        /// <summary>
        /// Cancel stops a synchronous Start, and CancelAsync stops a run begun with StartAsync.
        /// </summary>
        public abstract void Cancel();

        public abstract void StartAsync();

        public abstract void CancelAsync();

        public abstract void Close();

        // constructor
        public FileOperation(Record record)
        {
            // set parent record
            _parentRecord = record;
        }

        // raise the completed event
        protected void raise_Completed(object sender, AsyncCompletedEventArgs e)
        {
            // Copy the delegate to a local first so a handler removed on another thread between
            // the null check and the call can't cause a null reference.
            AsyncCompleteEventHandler handler = Completed;
            if (handler != null)
                handler(sender, e);
        }

        // raise the progress event
        protected void raise_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // Copied to a local for the same reason as in raise_Completed.
            AsyncProgressEventHandler handler = ProgressChanged;
            if (handler != null)
                handler(sender, e);
        }

        // raise the property changed event
        protected virtual void raise_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Copied to a local for the same reason as in raise_Completed.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(sender, e);
        }

        /// <summary>
        /// The sender is always this operation, so subclasses that override raise_PropertyChanged
        /// still get the right source.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            raise_PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
    #endregion

    #endregion
}
