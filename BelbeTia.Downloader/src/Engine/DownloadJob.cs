namespace BelbeTia.Downloader
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Net;
    using System.Security.Cryptography;
    using System.Threading;
    using Microsoft.Win32;

    /// <summary>
    /// The managed half of a CDownloadRecord. Its values live in the record's registry key (the request that
    /// Queue.Add wrote, which the engine completes with the file information); its worker thread fetches that
    /// information from the file service, downloads the file over HTTP into the record's directory, resuming a
    /// partial file, and checks the file's size and hash.
    /// </summary>
    internal class DownloadJob
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private Thread _worker;
        private volatile WebRequest _request;
        private volatile bool _stopping;
        private long _received;

        internal volatile CDownloadRecord.DownloadState State;
        internal volatile InternalState Detailed;
        internal volatile uint Rate;
        internal volatile int InfoVersion;
        internal SynchronizationContext PreorderSink;

        // What CDownloadQueue.Update last told the Queue.
        internal CDownloadRecord.DownloadState PostedState;
        internal InternalState PostedDetailed;
        internal long PostedReceived;
        internal int PostedInfo;
        internal int PostedPreorder;

        internal DownloadJob(string keyName)
        {
            KeyName = keyName;
            Load();
            State = (CDownloadRecord.DownloadState)GetInt("State", 0);
            Detailed = (InternalState)GetInt("DetailedState", 0);
            // A download the program left while it ran, or while it waited for its folder check, starts again from
            // its partial file.
            if (State == CDownloadRecord.DownloadState.active || State == CDownloadRecord.DownloadState.loading || State == CDownloadRecord.DownloadState.preorder)
                State = CDownloadRecord.DownloadState.pending;
            if (Retrying)
                Detailed = InternalState.load;
            _received = File.Exists(FilePath) ? new FileInfo(FilePath).Length : 0;
            PostedState = MainState;
            PostedDetailed = Detailed;
            PostedReceived = _received;
            PostedPreorder = PreorderState;
        }

        /// <summary>The record's registry key under HKCU.</summary>
        internal string KeyName { get; private set; }

        internal long Received { get { return Interlocked.Read(ref _received); } }

        internal bool IsRunning { get { return _worker != null && _worker.IsAlive; } }

        internal bool Paused { get { return GetInt("Paused", 0) == 1; } }

        /// <summary>
        /// Stopped because its file could not be written: it waits, pending, for the program's folder check and Retry.
        /// </summary>
        internal bool Retrying { get { return Detailed == InternalState.retrying || Detailed == InternalState.predownload_retrying; } }

        internal string Filename
        {
            get
            {
                string name = GetString("RealFilename");
                return name.Length > 0 ? name : GetString("Filename");
            }
        }

        internal string FilePath { get { return Path.Combine(GetString("Directory"), Filename); } }

        internal ulong Size
        {
            get
            {
                ulong size;
                ulong.TryParse(GetString("FileSize"), out size);
                return size;
            }
        }

        internal bool IsPreorder { get { return GetString("Preorder").Length > 0; } }

        internal DateTime DateAvailable
        {
            get
            {
                DateTime date;
                DateTime.TryParse(GetString("Preorder"), CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
                return date;
            }
        }

        /// <summary>
        /// The state the record shows: a download whose licence the user has not accepted yet waits for that.
        /// </summary>
        internal CDownloadRecord.DownloadState MainState
        {
            get
            {
                if (State == CDownloadRecord.DownloadState.downloaded && GetString("InstallEULA").Length > 0 && GetInt("EULAAccepted", 0) == 0)
                    return CDownloadRecord.DownloadState.pendingEULA;
                return State;
            }
        }

        /// <summary>
        /// The PreorderInfo.StateEnum value of the record.
        /// </summary>
        internal int PreorderState
        {
            get
            {
                if (!IsPreorder || State == CDownloadRecord.DownloadState.downloaded)
                    return (int)PreorderInfo.StateEnum.done;
                if (State == CDownloadRecord.DownloadState.loading)
                    return (int)PreorderInfo.StateEnum.Downloading;
                if (State == CDownloadRecord.DownloadState.preorder || Detailed == InternalState.finalerror_nopreorderaccess || Detailed == InternalState.finalerror_nopreorderconnect)
                    return (int)PreorderInfo.StateEnum.WaitingForKey;
                return (int)PreorderInfo.StateEnum.WaitingForFile;
            }
        }

        internal object Get(string name)
        {
            object value;
            lock (_values)
                _values.TryGetValue(name, out value);
            return value;
        }

        internal string GetString(string name)
        {
            return Convert.ToString(Get(name), CultureInfo.InvariantCulture);
        }

        internal int GetInt(string name, int defaultValue)
        {
            int value;
            return int.TryParse(GetString(name), out value) ? value : defaultValue;
        }

        internal void Set(string name, object value)
        {
            lock (_values)
            {
                _values[name] = value;
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyName))
                    key.SetValue(name, value);
            }
        }

        /// <summary>
        /// Reads the record's values from its registry key again.
        /// </summary>
        internal void Load()
        {
            lock (_values)
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyName))
                {
                    foreach (string name in key.GetValueNames())
                        _values[name] = key.GetValue(name);
                }
            }
        }

        internal void SetState(CDownloadRecord.DownloadState state)
        {
            State = state;
            Set("State", (int)state);
        }

        internal void SetDetailed(InternalState detailed)
        {
            Detailed = detailed;
            Set("DetailedState", (int)detailed);
        }

        internal void SetState(CDownloadRecord.DownloadState state, InternalState detailed)
        {
            SetDetailed(detailed);
            SetState(state);
        }

        /// <summary>
        /// Starts the worker thread (CDownloadQueue.Update does when no other download runs).
        /// </summary>
        internal void Start()
        {
            _stopping = false;
            SetState(CDownloadRecord.DownloadState.active, InternalState.initialize_retrievingfileinfo);
            _worker = new Thread(Run) { IsBackground = true, Name = "Download " + KeyName };
            _worker.Start();
        }

        /// <summary>
        /// Stops the worker thread, if it runs, and waits for it.
        /// </summary>
        internal void Stop()
        {
            _stopping = true;
            WebRequest request = _request;
            if (request != null)
                request.Abort();
            if (_worker != null)
                _worker.Join();
        }

        /// <summary>
        /// Stops a download in place (pause, suspend); it goes on later from its partial file. One that does not run
        /// stays as it is.
        /// </summary>
        internal void Halt()
        {
            bool running = IsRunning;
            Stop();
            if (running && State != CDownloadRecord.DownloadState.downloaded && State != CDownloadRecord.DownloadState.error)
                SetState(CDownloadRecord.DownloadState.pending, InternalState.download_pause_active);
        }

        internal bool Cancel(bool deleteFiles)
        {
            if (State == CDownloadRecord.DownloadState.downloaded)
                return false;
            Stop();
            SetState(CDownloadRecord.DownloadState.error, InternalState.download_canceled);
            if (deleteFiles)
                DeleteFile();
            return true;
        }

        /// <summary>
        /// Puts a failed or retrying download back into the queue, no longer paused, so that it starts.
        /// </summary>
        internal bool Retry()
        {
            if (State != CDownloadRecord.DownloadState.error && !Retrying)
                return false;
            // A file that came in whole but wrong is fetched again from the start.
            if (State == CDownloadRecord.DownloadState.error && Detailed >= InternalState.finalerror_wrongfilesize)
                DeleteFile();
            Set("Paused", 0);
            SetState(CDownloadRecord.DownloadState.pending, InternalState.load);
            return true;
        }

        internal void DeleteFile()
        {
            if (Filename.Length > 0 && File.Exists(FilePath))
                File.Delete(FilePath);
            Interlocked.Exchange(ref _received, 0);
        }

        /// <summary>
        /// Writes the post-download information of a checked download (Queue.DownloadComplete calls it).
        /// </summary>
        internal void Finish()
        {
            Rate = 0;
            SetDetailed(InternalState.download_complete);
            Queue.Log(TraceLevel.Info, "downloaded " + FilePath);
        }

        private void Run()
        {
            try
            {
                Download();
            }
            catch (Exception e)
            {
                // A file that cannot be written (its folder missing or read-only, the disk full) stops the record
                // before or during the transfer, to be retried once the program has checked the folder.
                if (!_stopping && ErrorState(e) == InternalState.error_filewritefailed)
                    SetState(CDownloadRecord.DownloadState.pending, Received > 0 ? InternalState.retrying : InternalState.predownload_retrying);
                else if (!_stopping)
                    Fail(ErrorState(e), e.Message);
            }
            _request = null;
        }

        private void Download()
        {
            ReadFileInfo();
            if (Size == 0)
            {
                Fail(InternalState.finalerror_nofilesize, "the file service gave no size");
                return;
            }
            if (IsPreorder && !CheckPreorder())
                return;
            SetDetailed(InternalState.initialize_disk);
            if (GetString("Directory").Length == 0)
            {
                if (string.IsNullOrEmpty(Record.DefaultDirectory))
                {
                    Fail(InternalState.finalerror_failedinit, "no download directory");
                    return;
                }
                Set("Directory", Record.DefaultDirectory);
            }
            Directory.CreateDirectory(GetString("Directory"));
            Interlocked.Exchange(ref _received, File.Exists(FilePath) ? new FileInfo(FilePath).Length : 0);
            if (Received < (long)Size)
                Transfer();
            if (_stopping)
                return;
            string md5 = GetString("Md5");
            if ((ulong)new FileInfo(FilePath).Length != Size)
                Fail(InternalState.finalerror_wrongfilesize, new FileInfo(FilePath).Length + " bytes, not " + Size);
            else if (md5.Length > 0 && string.Compare(Hash(FilePath), md5, StringComparison.OrdinalIgnoreCase) != 0)
                Fail(InternalState.finalerror_badhash, FilePath);
            else
                SetDetailed(InternalState.loading_done);
        }

        /// <summary>
        /// Asks the file service (the link's fileinfourl, else the FileInfoUrl setting) for the file's name, title,
        /// size, hash and transfer URL; the answer is "name=value" lines and fills in what the request left out.
        /// </summary>
        private void ReadFileInfo()
        {
            Queue.DownloadProtocol link = Queue.Parse(GetString("Protocol"));
            if (link != null && link.Url.Length > 0 && Get("Url") == null)
                Set("Url", link.Url);
            string url = link != null && link.FileInfoUrl.Length > 0 ? link.FileInfoUrl : ConfigurationManager.AppSettings["FileInfoUrl"];
            url += (url.Contains("?") ? "&" : "?") + "fileid=" + Uri.EscapeDataString(GetString("FileId"));
            Set("InfoUrl", url);
            using (HttpWebResponse response = Open(url, 0))
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    int split = line.IndexOf('=');
                    if (split > 0 && Get(line.Substring(0, split)) == null)
                        Set(line.Substring(0, split), line.Substring(split + 1));
                }
            }
            InfoVersion++;
        }

        /// <summary>
        /// A pre-ordered file downloads only once the pre-order service (the PreorderUrl setting) grants the user
        /// access to it.
        /// </summary>
        private bool CheckPreorder()
        {
            SetState(CDownloadRecord.DownloadState.preorder);
            try
            {
                string url = ConfigurationManager.AppSettings["PreorderUrl"] + "?fileid=" + Uri.EscapeDataString(GetString("FileId"));
                using (Open(url + "&ticket=" + Uri.EscapeDataString(CRanking.Ticket ?? string.Empty), 0))
                {
                }
            }
            catch (WebException e)
            {
                if (!_stopping)
                    Fail(e.Response != null ? InternalState.finalerror_nopreorderaccess : InternalState.finalerror_nopreorderconnect, e.Message);
                return false;
            }
            SetState(CDownloadRecord.DownloadState.active);
            return true;
        }

        private void Transfer()
        {
            SetState(CDownloadRecord.DownloadState.loading, Received > 0 ? InternalState.download_resume_pending : InternalState.download_active);
            using (HttpWebResponse response = Open(GetString("Url"), Received))
            using (Stream input = response.GetResponseStream())
            using (FileStream output = new FileStream(FilePath, response.StatusCode == HttpStatusCode.PartialContent ? FileMode.Append : FileMode.Create))
            {
                SetDetailed(InternalState.download_active);
                Interlocked.Exchange(ref _received, output.Length);
                long start = output.Length;
                Stopwatch clock = Stopwatch.StartNew();
                byte[] buffer = new byte[65536];
                int read;
                while (!_stopping && (read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    output.Write(buffer, 0, read);
                    Interlocked.Add(ref _received, read);
                    Rate = (uint)((Received - start) / Math.Max(clock.Elapsed.TotalSeconds, 0.001));
                }
            }
        }

        private HttpWebResponse Open(string url, long offset)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            if (offset > 0)
                request.AddRange(offset);
            _request = request;
            if (_stopping)
                throw new WebException("stopped", WebExceptionStatus.RequestCanceled);
            return (HttpWebResponse)request.GetResponse();
        }

        private void Fail(InternalState state, string reason)
        {
            SetState(CDownloadRecord.DownloadState.error, state);
            Queue.Log(TraceLevel.Error, "download " + GetString("FileId") + " failed: " + state + ": " + reason);
        }

        private static InternalState ErrorState(Exception e)
        {
            WebException web = e as WebException;
            HttpWebResponse response = web == null ? null : web.Response as HttpWebResponse;
            if (response != null)
            {
                switch (response.StatusCode)
                {
                    case HttpStatusCode.Unauthorized:
                        return InternalState.error_unauthorized;
                    case HttpStatusCode.Forbidden:
                        return InternalState.error_forbidden;
                    case HttpStatusCode.NotFound:
                        return InternalState.error_filenotfound;
                    default:
                        return InternalState.error_servererror;
                }
            }
            if (web != null)
                return web.Status == WebExceptionStatus.NameResolutionFailure ? InternalState.error_hostlookupfailed : InternalState.error_connectfailed;
            if (e is UriFormatException || e is NotSupportedException)
                return InternalState.error_badurl;
            if (e is IOException || e is UnauthorizedAccessException)
                return InternalState.error_filewritefailed;
            return InternalState.finalerror_unexpectederror;
        }

        private static string Hash(string path)
        {
            using (MD5 md5 = MD5.Create())
            using (FileStream file = File.OpenRead(path))
                return BitConverter.ToString(md5.ComputeHash(file)).Replace("-", string.Empty);
        }
    }
}
