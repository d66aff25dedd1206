using System;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace BelbeTia.Downloader
{
    /// <summary>
    /// Record maps to a CDownloadRecord object. It allows direct manipulation of a download in the downloader.
    /// </summary>
    public partial class Record : INotifyPropertyChanged
    {
        #region DelegateTypes
        public virtual event PropertyChangedEventHandler PropertyChanged;

        protected virtual void raise_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(sender, e);
        }
        #endregion

        #region ConstantValues

        // Download states
        public enum DownloadState
        {
            /// <summary>
            /// The numbers are cast straight to and from the native download state, so they must
            /// not change; dsMax marks the end of the range and is not a real state.
            /// </summary>
            dsPending = 0,
            dsActive = 1,
            dsFinished = 2,
            dsError = 3,
            dsPreorder = 4,
            dsLoading = 5,
            dsPendingEULA = 6,
            dsMax = 7,
        };

        // Internal states for CDownloadRecord
        public enum DetailedStateEnum
        {
            // pending states
            stateLoad = 0,
            stateInitialize_Pending = 1,        // register a downloadId
            stateInitialize_Active = 2,
            stateInitialize_Disk = 3,           // initializing disk

            stateCheckServer_Pending = 4,
            stateCheckServer_Active = 5,

            stateWaitInLine_Active = 6,

            // download states
            stateDownload_Active = 7,           // Transferring file
            stateDownload_Pause_Pending = 8,    // pausing
            stateDownload_Pause_Active = 9,     // waiting in place
            stateDownload_Resume_Pending = 10,  // resuming transfer

            // finishing states
            stateDownload_Complete = 11,        // file transfer complete
            stateDownload_AlreadyDownloaded = 12,// file already current in local cache
            stateDownload_Canceling = 13,       
            stateDownload_Canceled = 14,
            stateDownload_Finalizing = 15,      // writing post download information

            // initialization states
            stateInitialize_RetrievingFileInfo = 16,
            stateInitialize_RetrievingTransferInfo = 17,
            stateInitialize_RetrievingMirrorList = 18,
            stateInitialize_SelectingMirror = 19,
            stateInitialize_RetrievingTransferUrl = 20,

            // url failures
            stateError_BadUrl = 21,             // badly formed url
            stateError_GHTTPOutOfMemory = 22,   // our memory allocation couldn't serve the call
            stateError_GHTTPBufferOverflow = 23,// our buffer size where to small to handle the data received
            stateError_GHTTPParseURLFailed = 24,// invalid url - caught during url parse
            stateError_GHTTPHostLookupFailed = 25,// invalid server - OS doesn't see server
            stateError_GHTTPSocketFailed = 26,  // our machine reported some socket error
            stateError_GHTTPConnectFailed = 27, // couldn't connect to server
            stateError_GHTTPBadResponse = 28,   // server didn't respond with valid response
            stateError_GHTTPRequestRejected = 29,// handled by the user (service center doesn't do this)
            stateError_GHTTPUnauthorized = 30,  // server rejected the request because you weren't logged in
            stateError_GHTTPForbidden = 31,     // server rejected the request because you don't have access
            stateError_GHTTPFileNotFound = 32,  // couldn't find the requested file
            stateError_GHTTPServerError = 33,   // other server error
            stateError_GHTTPFileWriteFailed = 34,// disk was full or system write error
            stateError_GHTTPFileReadFailed = 35,// upload was problem
            stateError_GHTTPFileIncomplete = 36,// got less bytes than expected; didn't exceed file space
            stateError_GHTTPFileToBig = 37,

            // success paths errors
            stateError_GHTTPEncryptionError = 38,
            stateError_GHTTPRequestCancelled = 39,// user cancelled request while error waiting on some server to send back data - abort.

            stateFinalError_WrongFileSize = 40,
            stateFinalError_BlankSpots = 41,            // didn't get all the file
            stateFinalError_BadHash = 42,               // didn't get the right file
            stateFinalError_BadNumberedRename = 43,
            stateFinalError_UnknownRenameError = 44,
            stateFinalError_FailedInit = 45,
            stateFinalError_NoFileSize = 46,
            stateFinalError_UnexpectedError = 47,
            stateFinalError_QueryInfoFailed = 48,
            stateFinalError_QueryMirrorListFailed = 49,
            stateFinalError_NoAvailableMirrors = 50,
            stateFinalError_NoManifest = 51,
            stateFinalError_BadManifest = 52,
            stateFinalError_UnathorizedManifest = 53,
            stateFinalError_FailedManifestWrite = 54,
            stateFinalError_OldVersion = 55,
            stateFinalError_NoPreorderAccess = 56,
            stateFinalError_NoPreorderConnect = 57,
            stateFinalError_FailedDecrypt = 58,
            stateFinalError_DownloadRecordCorrupt = 59,
            stateFinalError_FileInfo = 60,
            stateFinalError_FileDelete = 61,

            stateInitialize_RetrievingInfoForFileID = 62,
            stateInitialize_RetrievingManifest = 63,

            // stopped, to be retried once the download folder has been checked
            Retrying = 64,
            PreDownloadRetrying = 65,

            /// <summary>
            /// state_MAX marks the end of the range; the detailed states are cast by number, so
            /// entries added later must keep the existing values.
            /// </summary>
            state_MAX = 66,
        }
        #endregion

        #region CSharpWrapperVariables

        #region CDownloadPointerPassThroughs

        private static string _defaultDirectory;
        private unsafe CDownloadRecord* _downloadRecord;
        private uint _remainingSeconds = 0;
        private bool _isWaitingInLine = false;
        private Record.DownloadState _state; // downloader state info
        private Record.DetailedStateEnum _detailedState;
        private PreorderInfo _preorderInfo;

        #endregion

        #region Wrapper 

        private FileOperation _currentFileOperation;

        // temporary holder for the GCHand used to map the callback holder class.
        private GCHandle _handle;
        private unsafe PSPCallback* _pspCallback; // direct GCHand mapped pointer.

        #endregion

        #endregion

        #region Instantiation
        // constructor.  
        public unsafe Record(CDownloadRecord* downloadRecord)
        {
            // Every native getter and setter below checks this pointer for null, so a null record
            // works as an empty, inert download.
            _downloadRecord = downloadRecord;
            _remainingSeconds = 0;
            _isWaitingInLine = false;
            _currentFileOperation = null;
            // PreorderInfo is created even when the pointer is null, but the Preorder property
            // hides it and returns null in that case.
            _preorderInfo = new PreorderInfo(_downloadRecord);

            // With a null pointer the cached states keep their defaults, dsPending and stateLoad,
            // because both enums have those members at 0.
            if (_downloadRecord != null)
            {
                // get the initial states
                _state = (DownloadState)DownloaderControl.GetState(_downloadRecord);
                _detailedState = (DetailedStateEnum)DownloaderControl.GetDetailedState(_downloadRecord);
                // File info is refreshed from the native record once here; later refreshes only
                // happen through OnUpdateFileInfo.
                DownloaderControl.UpdateFileInfo(_downloadRecord);
            }
        }
        #endregion // instantiation 

        #region DLLWrapper
        // specifies the default directory for the caching downloads
        // should be set the first time the downloader is used.
        public static string DefaultDirectory { get { return _defaultDirectory; } set { _defaultDirectory = value; } }

        // webserver coming back with BelbeTia ID's supported?
        public unsafe int BelbeTiaID
        {
            set
            {
                if (_downloadRecord == null)
                    return;

                DownloaderControl.SetBelbeTiaID(_downloadRecord, (UInt32)value);
            }
        }

        // amount of bytes received for this download
        public unsafe ulong BytesReceived { get { return _downloadRecord == null ? 0 : DownloaderControl.GetBytesReceived(_downloadRecord); } }

        // total bytes expected for this download
        public unsafe ulong BytesTotal { get { return _downloadRecord == null ? 0 : DownloaderControl.GetBytesTotal(_downloadRecord); } }

        // NIB id for execution status tracking
        public unsafe int NibID { get { return _downloadRecord == null ? 0 : DownloaderControl.GetNibID(_downloadRecord); } }

        // main downloader states?
        public Record.DownloadState State
        {
            get
            {
                // This is the cached value, changed only by OnUpdateState, so it can lag behind
                // the native record until that runs.
                return _state;
            }
        }

        // gets the current state - gives very detailed status
        public Record.DetailedStateEnum DetailedState
        {
            get
            {
                // This is the cached value, refreshed only by OnUpdateDetailedState.
                return _detailedState;
            }
        }

        // gets the current datarate
        public unsafe uint DataRate { get { return _downloadRecord == null ? 0 : DownloaderControl.GetDataRate(_downloadRecord); } }

        // gets the number of seconds until download completion
        public uint RemainingSeconds { get { return _remainingSeconds; } }

        // get state for whether we are waiting in line
        public bool IsWaitingInLine { get { return _isWaitingInLine; } }

        // get internal tracking information
        public unsafe int WaitInLinePosition { get { return _downloadRecord == null ? 0 : DownloaderControl.GetWaitInLinePosition(_downloadRecord); } }

        // get internal tracking information
        public unsafe int WaitInLineLength { get { return _downloadRecord == null ? 0 : DownloaderControl.GetWaitInLineLength(_downloadRecord); } }

        // get internal tracking information
        public unsafe int WaitInLineTimeEstimate { get { return _downloadRecord == null ? 0 : DownloaderControl.GetWaitInLineTimeEstimate(_downloadRecord); } }

        // gets the current downloadrecord pointer
        public unsafe CDownloadRecord* Data { get { return _downloadRecord; } }

        // evaluates various states and returns true if the record identifies as being busy.
        public unsafe bool IsBusy { get { return _downloadRecord == null ? false : DownloaderControl.GetInternalBusy(_downloadRecord) == 1 ? true : false; } }

        // returns true if the download is actively running.
        public unsafe bool IsRunning {  get { return _downloadRecord == null ? false : DownloaderControl.GetInternalDlActive(_downloadRecord) == 1 ? true : false; } }

        // set/get whether this is paused or not
        public unsafe bool IsPaused 
        { 
            get 
            { 
                if (_downloadRecord == null)
                    return false;

                // call into the downloader to try and get the value.  exposes a byte, not a bool directly.
                byte nPaused = DownloaderControl.GetInternalPaused(_downloadRecord);

                // convert to a bool for return
                return nPaused == 1;
            }

            set
            {
                if (_downloadRecord == null)
                    return;

                // check existing value and return prior to call if no change
                byte nPaused = DownloaderControl.GetInternalPaused(_downloadRecord);
                // When the value is unchanged, both the native call and the IsPaused notification
                // are skipped.
                if(nPaused == (value ? 1 : 0))
                    return;

                // call into the downloader to set the value.  exposes a byte, not a bool directly.
                DownloaderControl.InternalSetPaused(_downloadRecord, value ? 1 : 0);

                // The event fires only after the native flag has actually been changed.
                NotifyPropertyChanged("IsPaused");
            }
        }

        // do we have preorder info on this download?
        public unsafe bool IsPreorder { get { return _downloadRecord == null ? false : (DownloaderControl.GetInternalPreorderValid(_downloadRecord) == 0) ? false : true; } }

        // handle subscriber functionality
        public unsafe bool IsSubscriber 
        { 
            get 
            {
                // return false if someone try's to call without initializing.
                if (_downloadRecord == null)
                    return false;

                // call into the downloader to try and get the value.  exposes a byte, not a bool directly.
                return DownloaderControl.GetInternalSubscriber(_downloadRecord) == 1;
            }

            set
            {
                if (_downloadRecord == null)
                    return;

                // call into the downloader to set the value.  exposes a byte, not a bool directly.
                DownloaderControl.InternalSetSubscriber(_downloadRecord, value ? 1 : 0);

                // Unlike IsPaused, this notifies on every set, even when the value did not change.
                NotifyPropertyChanged("IsSubscriber");
            }
        }

        // handle autodownload flag
        public unsafe bool IsAutoDownload 
        { 
            get 
            {
                // return false if someone try's to call without initializing.
                if (_downloadRecord == null)
                    return false;

                // call into the downloader to try and get the value.  exposes a byte, not a bool directly.
                return DownloaderControl.GetInternalAutodownload(_downloadRecord) == 1;
            }
        }

        // handle autodownload flag
        public unsafe void SetAutoDownload()
        {
            if (_downloadRecord == null)
                return;

            // call into the downloader to set the value.
            DownloaderControl.InternalSetAutoDownload(_downloadRecord);

            // This notifies on every call, because the native setter is not checked first.
            NotifyPropertyChanged("IsAutoDownload");
        }

        // marked for deletion?
        public unsafe bool MarkedForDeletion { get { return _downloadRecord == null ? false : (DownloaderControl.GetInternalErase(_downloadRecord) == 1); } }

        // do we have preorder info on this download?
        public unsafe PreorderInfo Preorder { get { return _downloadRecord == null ? null : _preorderInfo; } }

        // Handle the pass through for the CRecordWrapper calls.
        public FileOperation CurrentFileOperation
        {
            get
            {
                return _currentFileOperation;
            }

            set
            {
                _currentFileOperation = value;

                NotifyPropertyChanged("CurrentFileOperation");
            }
        }

        // get internal tracking information
        public unsafe bool IsPSPFile { get { return _downloadRecord == null ? false : DownloaderControl.GetInternalPSP(_downloadRecord) != 0 ? true : false; } }

        // get internal tracking information
        public unsafe PSPTypesEnum PSPFileType { get { return _downloadRecord == null ? PSPTypesEnum.PSP_NONE : (PSPTypesEnum)DownloaderControl.GetInternalPSPType(_downloadRecord); } }

        // get internal tracking information
        public unsafe bool IsZipFile { get { return _downloadRecord == null ? false : !IsAutoRun && Filename.EndsWith(".zip", StringComparison.InvariantCultureIgnoreCase) ? true : false; } }

        // indicate that the end user has accepted the EULA
        public unsafe void AcceptEULA()
        {
            if (_downloadRecord == null)
                return;

            // Accepting the licence raises no property change, so listeners have to wait for a
            // later state update.
            DownloaderControl.InternalSetAcceptedEULA(_downloadRecord);
        }
        #endregion // DllWrappers

        #region CSharpWrapperMethods
        public enum PSPTypesEnum
        {
            /// <summary>
            /// These values are cast directly from the native PSP type. PSP_NONE is returned only
            /// when there is no record.
            /// </summary>
            PSP_GAME = 5,
            PSP_SAVEGAME = 4,
            PSP_PHOTO = 3,
            PSP_MUSIC = 2,
            PSP_VIDEO = 1,
            PSP_VIDEO_OLD = 0,
            PSP_NONE = -1
        }

        // start downloading the file represented by this record
        public unsafe bool Start()
        {
            // return false if someone try's to call without initializing.
            if (_downloadRecord == null)
                return false;

            // call into the downloader to start the download.
            if (DownloaderControl.Start(_downloadRecord, DownloaderControl.GetDownloadID(DownloaderControl.GetDownloadPtr()), DownloaderControl.WM_STARTDOWNLOAD, _downloadRecord, 0) == 1)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Stop downloading the file represented by this record
        /// </summary>
        /// <param name="bDelete">Whether to allow the file to be deleted perminently.</param>
        public unsafe bool Cancel(bool bDelete)
        {
            // return false if someone try's to call without initializing.
            if (_downloadRecord == null)
                return false;

            // call into the downloader to cancel the download.
            if (DownloaderControl.InternalCancel(_downloadRecord, bDelete ? 1 : 0) == 0)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Retry the download
        /// </summary>
        // retry in a download that encountered an error
        public unsafe bool Retry()
        {
            // return false if someone try's to call without initializing.
            if (_downloadRecord == null)
                return false;

            // call into the downloader to retry the download.
            return DownloaderControl.InternalRetryFileOp(_downloadRecord) == 1;
        }

        // callback functionality indicates CDownloadRecord destroyed, do not bother trying to do any more intereaction
        internal unsafe void RecordDisposed()
        {
            // After this the wrapper acts like a record built with a null pointer, but the cached
            // State and DetailedState keep their last values.
            _downloadRecord = null;
        }
        #endregion // CSharpWrapper

        #region CLRMethods
        
        // script handling wrapper
        internal unsafe void SetState(Record.DownloadState state, Record.DetailedStateEnum detailedState)
        {
            if (_downloadRecord == null)
                return;

            // These casts go by numeric value, so the values in DownloadState and
            // DetailedStateEnum must stay the same as the native enums.
            DownloaderControl.SetState(_downloadRecord, (CDownloadRecord.DownloadState)(int)state, (InternalState)detailedState);
        }

        // overload without the detailed state
        internal unsafe void SetState(Record.DownloadState state)
        {
            if (_downloadRecord == null)
                return;

            DownloaderControl.SetState(_downloadRecord, (CDownloadRecord.DownloadState)(int)state);
        }

        // script handling wrapper
        internal unsafe void SetDetailedState(DetailedStateEnum value)
        {
            if (_downloadRecord == null)
                return;

            // This is the same numeric cast as in SetState, so the enum values must not be
            // renumbered.
            DownloaderControl.SetDetailedState(_downloadRecord, (InternalState)(int)value);
        }

        // trigger a notify event.
        internal void NotifyPropertyChanged(string prop)
        {
            raise_PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }

        // manage situation where filename changed during run
        internal unsafe void OnUpdateFileInfo()
        {
            if (_downloadRecord == null)
                return;

            // The native file info is refreshed first, so listeners of these six names read the new values.
            DownloaderControl.UpdateFileInfo(_downloadRecord);

            NotifyPropertyChanged("Filename");
            NotifyPropertyChanged("Title");
            NotifyPropertyChanged("BytesTotal");
            NotifyPropertyChanged("DownloadUrl");
            NotifyPropertyChanged("InfoUrl");
            NotifyPropertyChanged("NibID");
        }

        // Manage situations where the downloader changed state
        internal unsafe bool OnUpdateState(bool notify)
        {
            // This returns true only when the state changed. With notify false the cache is
            // updated silently, so the caller must raise State itself if needed.
            if (_downloadRecord != null)
            {
                // no call overload for calling the downloader state - as of now so provide cast.
                DownloadState state = (DownloadState)DownloaderControl.GetState(_downloadRecord);

                // check if changed
                if (state != _state)
                {
                    _state = state;

                    // notify change as needed
                    if (notify)
                        NotifyPropertyChanged("State");

                    return true;
                }
            }

            return false;
        }

        // react in detail to state changes
        internal unsafe void OnUpdateDetailedState()
        {
            if (_downloadRecord != null)
            {
                // no call overload for calling the downloader state - as of now so provide cast.
                DetailedStateEnum detState = (DetailedStateEnum)DownloaderControl.GetDetailedState(_downloadRecord);

                // Unlike OnUpdateState, a change here is always announced and nothing is returned.
                if (_detailedState != detState)
                {
                    _detailedState = detState;
                    NotifyPropertyChanged("DetailedState");
                }
            }
        }
        #endregion
    }
}
