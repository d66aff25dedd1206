/*
 * Keeps one process-wide download queue, reached through a weakly held instance, that wraps native
 * queue objects and mirrors their records in an observable collection of Record wrappers. Parse
 * turns a "comrade:" link into a DownloadProtocol, and Add stores that protocol as a registry
 * subkey under the current user. When the protocol's user is the active user, Add calls InitList,
 * which reloads the native list and adds a wrapper for each native record not yet mirrored.
 * Callers must call Think periodically: it updates the native queue, runs shutdown once Shutdown
 * has been called, and otherwise removes at most one update record per minute. A static UserId
 * gates loading, so nothing is loaded until it is positive.
 */
namespace BelbeTia.Downloader
{
    using System.Web;
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.Versioning;
    using System.Security;
    using System.Security.Permissions;

    public partial class Queue : IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Native objects the queue passes to or calls on the native queue. The IsSuspended getter
        /// treats a null _downloadQueue as "not suspended".
        /// </summary>
        private unsafe CServiceReport* _serviceReport;
        private unsafe CDownloadQueue* _downloadQueue;
        private unsafe CFileHelperThread* _fileHelperThread;
        /// <summary>
        /// Wrappers for native records, matched to them by pointer identity in LookUpRecord, so
        /// InitList adds at most one wrapper per native record.
        /// </summary>
        private ObservableCollection<Record> _records;
        private unsafe CUpdateItemInfo* _info;
        private unsafe PostWindow* _postWindow;
        /// <summary>
        /// Passed to the native InitList as 1 when true and 0 when false.
        /// </summary>
        private bool _pauseAll;
        private bool _autoSelect;
        /// <summary>
        /// Backing delegate for PropertyChanged. Only the synchronized accessors change it.
        /// </summary>
        private PropertyChangedEventHandler _propertyChanged;
        private bool _debugInit;
        /// <summary>
        /// Time of the last update-record check in Think. Think compares the current time against
        /// it to limit that check to about once a minute.
        /// </summary>
        private DateTime _lastTime;
        /// <summary>
        /// A weak reference, so the queue does not keep itself alive. Once the target is collected,
        /// currentInstance returns null and Instance builds a new queue.
        /// </summary>
        private static WeakReference _weakInstance = null;
        /// <summary>
        /// Think runs shutdown for any value other than init, and IsShutdown reports true once this
        /// reaches shutdown.
        /// </summary>
        private static ShutdownState _shutdownState;
        /// <summary>
        /// Zero or negative means no active user, and InitList then does nothing.
        /// </summary>
        private static int _userId = 0;
        private static TraceLevel _debugLevel;
        private static string _debugPath;

        /// <summary>
        /// MethodImplOptions.Synchronized locks on this instance, so concurrent subscribe and
        /// unsubscribe calls cannot lose a handler.
        /// </summary>
        public virtual event PropertyChangedEventHandler PropertyChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                this._propertyChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                this._propertyChanged -= value;
            }
        }

        /// <summary>
        /// The delegate is copied to a local first, so an unsubscribe on another thread between the
        /// null check and the call cannot leave it null.
        /// </summary>
        [SpecialName]
        protected virtual void raise_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PropertyChangedEventHandler handler = this._propertyChanged;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        /// <summary>
        /// A case-insensitive substring test anywhere in the text. Parse searches case-sensitively,
        /// so "COMRADE:x?fileid=1" passes this test but Parse returns null for it.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsProtocolString(string text)
        {
            bool isProtocol;
            if (text.ToLower().Contains("comrade:"))
            {
                isProtocol = true;
            }
            else
            {
                isProtocol = false;
            }
            return isProtocol;
        }

        /// <summary>
        /// Parses from the first "comrade:" onward and returns null unless the result has a
        /// non-empty FileId. For example, "comrade:x?fileid=42&amp;nibid=7" gives FileId "42",
        /// NibId 7 and a freshly generated UniqueSession. A numeric option that is missing or not a
        /// number leaves its field at 0, because int.TryParse writes 0 on failure.
        /// </summary>
        public static DownloadProtocol Parse(string text)
        {
            DownloadProtocol protocol = null;
            DownloadProtocol result;
            string[] components = null;
            char[] separator = null;
            Uri uri = null;
            int schemeIndex;
            string optionSource = null;
            // A case-sensitive search, so only the lowercase scheme text is found.
            schemeIndex = text.IndexOf("comrade:");
            if (schemeIndex < 0)
            {
                result = null;
            }
            else
            {
                // A malformed link gives null, as a link of another scheme does. Text before the
                // scheme is ignored for parsing, but Protocol keeps the full input string.
                if (!Uri.TryCreate(text.Substring(schemeIndex), UriKind.Absolute, out uri) || string.Compare(uri.Scheme, "comrade") != 0)
                {
                    result = null;
                }
                else
                {
                    // The query stays escaped here, so an encoded '&' does not split an option, and
                    // GetOptionParameter URL-decodes each value once. For example, "%2541" becomes
                    // "%41".
                    optionSource = uri.GetComponents(UriComponents.Query, UriFormat.UriEscaped);
                    protocol = new DownloadProtocol();
                    separator = new char[] { '&' };
                    // An empty query splits into one empty entry, which matches no option. Every
                    // string field then becomes empty, FileId is empty, and Parse returns null.
                    components = optionSource.Split(separator);
                    // The whole input, including any text before the scheme, is kept in Protocol,
                    // and Add stores it as is.
                    protocol.Protocol = text;
                    protocol.FileId = GetOptionParameter(components, "fileid");
                    int.TryParse(GetOptionParameter(components, "nibid"), out protocol.NibId);
                    protocol.UniqueSession = GetOptionParameter(components, "uniquesession");
                    // Every protocol Parse returns has a session id: a new GUID is used when the
                    // link gives none.
                    if (string.IsNullOrEmpty(protocol.UniqueSession))
                    {
                        Guid guid = Guid.NewGuid();
                        protocol.UniqueSession = guid.ToString();
                    }
                    protocol.DownloadPageUrl = GetOptionParameter(components, "downloadpageurl");
                    protocol.FileSize = GetOptionParameter(components, "filesize");
                    protocol.FileInfoUrl = GetOptionParameter(components, "fileinfourl");
                    protocol.Login = GetOptionParameter(components, "login");
                    protocol.Nick = GetOptionParameter(components, "nick");
                    protocol.Ticket = GetOptionParameter(components, "ticket");
                    protocol.ManifestUrl = GetOptionParameter(components, "manifesturl");
                    int.TryParse(GetOptionParameter(components, "mirrorid"), out protocol.MirrorId);
                    int.TryParse(GetOptionParameter(components, "qosinterval"), out protocol.QosInterval);
                    protocol.RealFilename = GetOptionParameter(components, "realfilename");
                    protocol.Title = GetOptionParameter(components, "title");
                    protocol.Url = GetOptionParameter(components, "url");
                    protocol.Version = GetOptionParameter(components, "version");
                    // IsValid only requires FileId, so a link without a URL or title is still
                    // accepted.
                    if (protocol.IsValid)
                    {
                        result = protocol;
                    }
                    else
                    {
                        result = null;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the URL-decoded value of the first entry whose name matches the option
        /// case-insensitively and is followed directly by ':' or '='. "FileId=42" matches "fileid"
        /// and gives "42". "fileidx=1" does not match, since the seventh character is 'x'.
        /// "fileid=" does not match either, since the value must be at least one character long. If
        /// nothing matches, it returns an empty string, not null. HttpUtility.UrlDecode also turns
        /// '+' into a space.
        /// </summary>
        private static string GetOptionParameter(string[] options, string option)
        {
            string entry = null;
            int i;
            for (i = 0; i < options.Length; i++)
            {
                entry = options[i];
                if (entry.StartsWith(option, true, CultureInfo.CurrentCulture) && (entry.Length > (option.Length + 1)) && ((entry[option.Length] == ':') || (entry[option.Length] == '=')))
                {
                    return HttpUtility.UrlDecode(entry.Substring(option.Length + 1));
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Only reports whether a queue is alive now; unlike Instance, it never creates one.
        /// </summary>
        public static bool IsCreated
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool isCreated;
                if (currentInstance != null)
                {
                    isCreated = true;
                }
                else
                {
                    isCreated = false;
                }
                return isCreated;
            }
        }

        /// <summary>
        /// Creates a queue whenever none exists or the previous one was collected. Callers must
        /// hold the returned reference themselves, because the static field keeps it only weakly.
        /// </summary>
        public static Queue Instance
        {
            get
            {
                Queue instance = currentInstance;
                if (instance == null)
                {
                    instance = new Queue();
                    _weakInstance = new WeakReference(instance);
                }
                return instance;
            }
        }

        public ObservableCollection<Record> Records
        {
            get
            {
                return this._records;
            }
        }

        public static TraceLevel DebugLevel
        {
            get
            {
                return _debugLevel;
            }
            set
            {
                _debugLevel = value;
            }
        }

        /// <summary>
        /// The setter appends the extension, so the value read back differs from the one written:
        /// setting "logs\dl" gives "logs\dl.dlmlog".
        /// </summary>
        public static string DebugPath
        {
            get
            {
                return _debugPath;
            }
            set
            {
                _debugPath = value + ".dlmlog";
            }
        }

        /// <summary>
        /// Reloads the live queue's list only when the value actually changes. InitList only adds
        /// wrappers, so wrappers already in Records stay.
        /// </summary>
        public static int UserId
        {
            get
            {
                return _userId;
            }
            set
            {
                if (value != _userId)
                {
                    _userId = value;
                    Queue instance = currentInstance;
                    if (instance != null)
                    {
                        instance.InitList();
                    }
                }
            }
        }

        /// <summary>
        /// Copies the native character string into a new managed string.
        /// </summary>
        public static unsafe string KeySoftware
        {
            get
            {
                return new string(CDownloadQueue.KeySoftware());
            }
        }

        /// <summary>
        /// Only records the request. The shutdown work itself runs on the next Think call that
        /// finds a live instance.
        /// </summary>
        public static void Shutdown()
        {
            _shutdownState = ShutdownState.startshutdown;
        }

        /// <summary>
        /// Also true when no queue instance is alive, including before one was ever created.
        /// </summary>
        public static bool IsShutdown
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool shutdown;
                if ((_shutdownState != ShutdownState.shutdown) && (currentInstance != null))
                {
                    shutdown = false;
                }
                else
                {
                    shutdown = true;
                }
                return shutdown;
            }
        }

        /// <summary>
        /// The value is converted to the ANSI code page in unmanaged memory and passed to the
        /// native layer. The buffer is freed as soon as that call returns.
        /// </summary>
        public static unsafe string Ticket
        {
            set
            {
                IntPtr ansiTicket = Marshal.StringToHGlobalAnsi(value);
                sbyte* pszTicket = (sbyte*) ansiTicket.ToPointer();
                CRanking.SetTicket(pszTicket);
                Marshal.FreeHGlobal((IntPtr) pszTicket);
            }
        }

        /// <summary>
        /// The setter reads the current value first, so the native call and the change notification
        /// happen only when the value really changes.
        /// </summary>
        public unsafe bool IsSuspended
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                bool suspended;
                if (this._downloadQueue == null)
                {
                    suspended = false;
                }
                else
                {
                    if (this._downloadQueue->IsSuspended())
                    {
                        suspended = true;
                    }
                    else
                    {
                        suspended = false;
                    }
                }
                return suspended;
            }
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                if (this.IsSuspended != value)
                {
                    this._downloadQueue->SetIsSuspended(value);
                    this.OnNotifyPropertyChanged("IsSuspended");
                }
            }
        }

        /// <summary>
        /// Returns false for a null or invalid protocol, or when the registry write throws. A
        /// duplicate returns true without writing anything, so the caller treats it as accepted.
        /// Otherwise it writes one new subkey named by a fresh GUID, closes the keys on every path,
        /// and reloads the list only when userId is the active user.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool Add(DownloadProtocol protocol, int userId)
        {
            RegistryKey key = null;
            RegistryKey currentUser = null;
            bool result;
            Queue instance = null;
            ValueType subscriptionId = null;
            if (protocol == null || !protocol.IsValid)
            {
                result = false;
            }
            else if (DuplicateDownload(protocol.FileId, userId))
            {
                result = true;
            }
            else
            {
                result = true;
                try
                {
                    subscriptionId = Guid.NewGuid();
                    currentUser = Registry.CurrentUser;
                    // The boxed Guid is turned into its default text form inside braces, so each
                    // call creates a new subkey beside the existing ones.
                    key = currentUser.CreateSubKey(new string(CDownloadQueue.KeySubscription()) + @"\{" + subscriptionId + "}");
                    if (!string.IsNullOrEmpty(protocol.Protocol))
                    {
                        key.SetValue("Protocol", protocol.Protocol);
                    }
                    // FileId and userId are always written. Every later value is written only when
                    // it is set, so a reader must treat a missing value as "not given".
                    key.SetValue("FileId", protocol.FileId);
                    key.SetValue("userId", userId);
                    if (protocol.NibId > 0)
                    {
                        key.SetValue("NibId", protocol.NibId);
                    }
                    if (!string.IsNullOrEmpty(protocol.ManifestUrl))
                    {
                        key.SetValue("ManifestUrl", protocol.ManifestUrl);
                    }
                    if (!string.IsNullOrEmpty(protocol.Title))
                    {
                        key.SetValue("Title", protocol.Title);
                    }
                    if (!string.IsNullOrEmpty(protocol.UniqueSession))
                    {
                        key.SetValue("UniqueSession", protocol.UniqueSession);
                    }
                    if (!string.IsNullOrEmpty(protocol.RealFilename))
                    {
                        key.SetValue("RealFilename", protocol.RealFilename);
                    }
                    // A size of "0" is skipped as well as an empty one, so "0" and "not given" are
                    // stored the same way.
                    if (!string.IsNullOrEmpty(protocol.FileSize) && (string.Compare(protocol.FileSize, "0") != 0))
                    {
                        key.SetValue("FileSize", protocol.FileSize);
                    }
                    if (protocol.MirrorId != 0)
                    {
                        key.SetValue("MirrorId", protocol.MirrorId);
                    }
                    if (protocol.QosInterval != 0)
                    {
                        key.SetValue("QosInterval", protocol.QosInterval);
                    }
                }
                catch (Exception)
                {
                    result = false;
                    Debug.WriteLine("Failed to write record in Queue::Add()");
                }
                if (key != null)
                {
                    key.Close();
                }
                if (currentUser != null)
                {
                    currentUser.Close();
                }
                // A write for another user stays in the registry only; the active list is not
                // reloaded.
                if (result && (_userId == userId))
                {
                    instance = currentInstance;
                    if (instance != null)
                    {
                        instance.InitList();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns false when no queue is alive; otherwise the native queue answers.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool IsDownloading([MarshalAs(UnmanagedType.U1)] bool checkLoading)
        {
            Queue instance = currentInstance;
            bool result;
            if (instance == null)
            {
                result = false;
            }
            else
            {
                result = instance._downloadQueue->IsDownloading(checkLoading);
            }
            return result;
        }

        /// <summary>
        /// Reloads the native list for the active user, then walks it. Records with a pending NIB
        /// are removed from the native queue, and the index is stepped back so the record that
        /// moves into that slot is not skipped. Size() is read again on each pass because removals
        /// shrink it. For example, with three records where record 0 is pending: it is removed, i
        /// goes to -1 and then back to 0, and the former record 1 is checked next.
        /// </summary>
        public unsafe void InitList()
        {
            CDownloadRecord* record;
            int i;
            Record item = null;
            if (_userId <= 0)
            {
            }
            else
            {
                this._downloadQueue->InitList(this._serviceReport, this._info, this._pauseAll ? 1 : 0, _userId);
                for (i = 0; i < this._downloadQueue->Size(); i++)
                {
                    record = this._downloadQueue->Item(i);
                    if (record->IsNIBPending() != 0)
                    {
                        this._downloadQueue->Remove(record);
                        i--;
                    }
                    else
                    {
                        // Records already mirrored keep their existing wrapper, so reloading does
                        // not duplicate entries in Records.
                        item = this.LookUpRecord(record);
                        if (item == null)
                        {
                            item = new Record(record);
                            this._records.Add(item);
                        }
                    }
                }
            }
        }

        public unsafe int GetStateCount(CDownloadRecord.DownloadState dlState)
        {
            return this._downloadQueue->GetStateCount(dlState);
        }

        /// <summary>
        /// Returns the first record in collection order whose state matches, or null. The
        /// enumerator is disposed in finally, as a foreach loop would do.
        /// </summary>
        public Record GetNextItem(Record.DownloadState dlState)
        {
            IEnumerator<Record> enumerator = this._records.GetEnumerator();
            Record current = null;
            try
            { 
                while (enumerator.MoveNext())
                {
                    current = enumerator.Current;
                    if (current.State == dlState)
                    {
                        return current;
                    }
                }
            }
            finally
            {
              IDisposable disposable = enumerator;
              if (disposable != null)
              {
                 disposable.Dispose();
              }
            }
            return null;

        }

        /// <summary>
        /// Returns true without querying the disk when the record has no native data or reports a
        /// size of 0, and bytesFree then stays 0. Otherwise free space must be strictly larger than
        /// the size: with 100 bytes needed and 100 free, the result is false. A failed disk query
        /// also gives false.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool IsDiskSpaceAvailable(Record record, string directory, out ulong bytesFree)
        {
            bool result;
            bytesFree = 0L;
            if (record.Data != null)
            {
                ulong byteSize = record.Data->GetByteSize();
                if (byteSize == 0L)
                {
                    result = true;
                }
                else
                {
                    ulong totalFree = 0L;
                    ulong totalBytes = 0L;
                    if (!GetDiskFreeSpace(directory, out bytesFree, out totalBytes, out totalFree))
                    {
                        result = false;
                    }
                    else
                    {
                        if (bytesFree > byteSize)
                        {
                            result = true;
                        }
                        else
                        {
                            result = false;
                        }
                        return result;
                    }
                }
                return result;
            }
            else
            {
                result = true;
            }
            return result;
        }

        public void SaveOrder()
        {
        }

        public unsafe int ContainsSubscriberRecord()
        {
            return this._downloadQueue->ContainsSubscriberRecord();
        }

        /// <summary>
        /// Updates the native queue on every call before anything else. While the state is init,
        /// the update-record check runs only when more than one minute has passed. With a last
        /// check at 10:00:00, a call at 10:00:59 skips it, and a call at 10:01:01 checks and moves
        /// _lastTime forward. A span of exactly 60 seconds also skips it, because the test is
        /// strictly greater.
        /// </summary>
        public static unsafe void Think(DateTime now)
        {
            Queue instance = currentInstance;
            if (instance == null)
            {
            }
            else
            {
                instance._downloadQueue->Update();
                if (_shutdownState != ShutdownState.init)
                {
                    // Runs for each Think call while the state is anything other than init.
                    instance.shutdown();
                }
                else
                {
                    CDownloadRecord* updateRecord;
                    TimeSpan span = now - instance._lastTime;
                    if (span.TotalMinutes > 1.0)
                    {
                        instance._lastTime = now;
                        updateRecord = instance._downloadQueue->GetUpdateRecord();
                        if (updateRecord != null)
                        {
                          // The update record is removed with its files deleted.
                          instance.Remove(updateRecord, true);
                        }
                    }
                }
            }
        }

        public unsafe void MigrateVistaDownloads()
        {
            this._downloadQueue->MigrateVistaDownloads();
        }

        public unsafe int GetSize()
        {
            return this._downloadQueue->Size();
        }

        /// <summary>
        /// Ignores null. A record that needs uninstalling first loses its wrapper and its place in
        /// the native queue. A cancel is then requested in every case. Files are recycled or the
        /// record is removed internally only when no plugin request is pending; otherwise neither
        /// happens in this call.
        /// </summary>
        private unsafe void Remove(CDownloadRecord* pDL, [MarshalAs(UnmanagedType.U1)] bool deleteFiles)
        {
            Record record = null;
            if (pDL != null)
            {
                if (pDL->NeedsUninstall() != 0)
                {
                    record = this.LookUpRecord(pDL);
                    if (record != null)
                    {
                        this._records.Remove(record);
                    }
                    this._downloadQueue->Remove(pDL);
                }
                pDL->CancelRequested(1);
                if (pDL->IsPluginRequestPending() == 0)
                {
                    if (deleteFiles)
                    {
                        this.RecycleFinishedFile(pDL);
                    }
                    else
                    {
                        this.RemoveInternal(pDL);
                    }
                }
            }
        }

        /// <summary>
        /// A null record is ignored. A record whose Data is null reaches the pointer overload,
        /// which also ignores it.
        /// </summary>
        public unsafe void Remove(Record record, [MarshalAs(UnmanagedType.U1)] bool deleteFiles)
        {
            if (record != null)
            {
                this.Remove(record.Data, deleteFiles);
            }
        }

        /// <summary>
        /// Acts only on the first record with a matching FileID. The break stops the loop before
        /// MoveNext runs again. The removal can change Records, and a changed collection makes the
        /// next MoveNext throw.
        /// </summary>
        public unsafe void Remove(int fileID, [MarshalAs(UnmanagedType.U1)] bool deleteFiles)
        {
            IEnumerator<Record> enumerator = this._records.GetEnumerator();
            Record record = null;
            try
            { 
                while (enumerator.MoveNext())
                {
                    record = enumerator.Current;
                    if (record.FileID == fileID)
                    {
                        this.Remove(record.Data, deleteFiles);
                        break;
                    }
                }
            }
            finally
            {
              IDisposable disposable = enumerator;
              if (disposable != null)
              {
                 disposable.Dispose();
              }
            }
        }

        /// <summary>
        /// Clears both the native queue and the wrappers, so Records does not keep entries for
        /// records that no longer exist.
        /// </summary>
        public unsafe void RemoveAll()
        {
            this._downloadQueue->RemoveAll();
            this._records.Clear();
        }

        /// <summary>
        /// A linear search by pointer identity. A null pointer, or a record with no wrapper, gives
        /// null.
        /// </summary>
        public unsafe Record LookUpRecord(CDownloadRecord* pDL)
        {
            IEnumerator<Record> enumerator = null;
            Record current = null;
            Record found = null;
            if (pDL == null)
            {
                return null;
            }
            enumerator = this._records.GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    current = enumerator.Current;
                    if (current.Data == pDL)
                    {
                        found = current;
                        break;
                    }
                }
            }
            finally
            {
              IDisposable disposable = enumerator;
              if (disposable != null)
              {
                 disposable.Dispose();
              }
            }
            return found;
        }

        /// <summary>
        /// Progress for a native record that has no wrapper is ignored.
        /// </summary>
        public unsafe void ProgressChanged(CDownloadRecord* pDL)
        {
            Record record = this.LookUpRecord(pDL);
            if (record == null)
            {
            }
            else
            {
                record.OnUpdateProgress();
            }
        }

        /// <summary>
        /// Null when no queue was ever created or the last one has been collected.
        /// </summary>
        protected static Queue currentInstance
        {
            get
            {
                Queue instance;
                if (_weakInstance != null)
                {
                    instance = (Queue) _weakInstance.Target;
                }
                else
                {
                    instance = null;
                }
                return instance;
            }
        }

        /// <summary>
        /// ANSI entry point of the kernel32 free-space query. SuppressUnmanagedCodeSecurity skips
        /// the security stack walk on each call.
        /// </summary>
        [SuppressUnmanagedCodeSecurity, DllImport("kernel32.dll", CharSet=CharSet.Ansi, ExactSpelling=true)]
        private static extern bool GetDiskFreeSpaceExA([MarshalAs(UnmanagedType.LPStr)] string lpDirectoryName, out ulong lpFreeBytesAvailableToCaller, out ulong lpTotalNumberOfBytes, out ulong lpTotalNumberOfFreeBytes);
        /// <summary>
        /// Standard dispose pattern: cleanup runs here, and the finalizer is then suppressed.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void ReleaseOnDispose()
        {
            this.ReleaseUnmanaged();
        }

        protected void OnNotifyPropertyChanged(string propertyName)
        {
            this.raise_PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Acts only on a record in the loading_done state: it finishes the record, runs the
        /// plugin, and then marks the record downloaded. A later call does nothing once GetDLState
        /// no longer reports loading_done.
        /// </summary>
        private unsafe void DownloadComplete(CDownloadRecord* pDL)
        {
            if ((pDL != null) && (pDL->GetDLState() == InternalState.loading_done))
            {
                pDL->Finish();
                pDL->PluginRun();
                pDL->SetDLState(CDownloadRecord.DownloadState.downloaded);
            }
        }

        /// <summary>
        /// Both branches reach ReleaseUnmanaged; the disposing branch goes through
        /// ReleaseOnDispose.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.ReleaseOnDispose();
            }
            else
            {
                this.ReleaseUnmanaged();
            }
        }

        /// <summary>
        /// Stages of shutdown. Think compares against init, and IsShutdown compares against
        /// shutdown.
        /// </summary>
        private enum ShutdownState
        {
            init,
            startshutdown,
            cancelingRecords,
            cancelingThread,
            shutdown
        }

        /// <summary>
        /// Plain field holder that Parse fills and Add stores in the registry. String fields Parse
        /// leaves unset are empty, not null.
        /// </summary>
        public class DownloadProtocol : IDisposable
        {
            public string FileId;
            public string Login;
            public string Nick;
            public string Ticket;
            public int NibId;
            public string ManifestUrl;
            public string RealFilename;
            public string UniqueSession;
            public string Protocol;
            public string Title;
            public string FileSize;
            public string Version;
            public string DownloadPageUrl;
            public string FileInfoUrl;
            public int MirrorId;
            public int QosInterval;
            public string Url;

            /// <summary>
            /// FileId is the only field required, and both Parse and Add reject a protocol without
            /// it.
            /// </summary>
            public bool IsValid
            {
                [return: MarshalAs(UnmanagedType.U1)]
                get
                {
                    bool hasFileId;
                    if (!string.IsNullOrEmpty(this.FileId))
                    {
                        hasFileId = true;
                    }
                    else
                    {
                        hasFileId = false;
                    }
                    return hasFileId;
                }
            }

            public DownloadProtocol()
            {
            }

            protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
            {
                if (disposing)
                {
                    this.ReleaseManaged();
                }
                else
                {
                    this.ReleaseUnmanaged();
                }
            }

            private void ReleaseManaged()
            {
            }

            private void ReleaseUnmanaged()
            {
            }

            public void Dispose()
            {
                this.Dispose(true);
                GC.SuppressFinalize(this);
            }
        }
    }
}
