using System;
using System.Configuration;
using System.IO;

namespace BelbeTia.Downloader
{
    // The half of Record that reads the values of the download (its registry request completed by the file
    // information), transfers PSP files and reports progress.
    public partial class Record
    {
        // memory stick folders by PSPTypesEnum value
        private static readonly string[] _pspFolders = { "MP_ROOT/100MNV01", "VIDEO", "MUSIC", "PICTURE", "PSP/SAVEDATA", "PSP/GAME" };

        public int FileID { get { return GetDWord("FileId", 0); } }

        public unsafe string Filename { get { return _downloadRecord == null ? string.Empty : DownloaderControl.GetFilename(_downloadRecord); } }

        public string Title { get { return GetString("Title"); } }

        // the transfer url of the file
        public string DownloadUrl { get { return GetString("Url"); } }

        // the url the file information came from
        public string InfoUrl { get { return GetString("InfoUrl"); } }

        public string InstallEULA { get { return GetString("InstallEULA"); } }

        // the arguments of the installer, with the {parameters} the library fills in
        public string InstallCommandLine { get { return GetString("InstallCommandLine"); } }

        public bool IsAutoRun { get { return GetDWord("AutoRun", 0) == 1; } }

        public bool IsSilentInstall { get { return GetDWord("SilentInstall", 0) == 1; } }

        // folder the file is downloaded to; empty until set or until the download starts in DefaultDirectory
        public unsafe string Directory
        {
            get { return GetString("Directory"); }
            set
            {
                if (_downloadRecord == null)
                    return;

                DownloaderControl.SetString(_downloadRecord, "Directory", value);
                NotifyPropertyChanged("Directory");
            }
        }

        public string GetRunFilePath()
        {
            return Path.Combine(Directory, Filename);
        }

        // reads a number value of the download
        public unsafe int GetDWord(string name, int defaultValue)
        {
            return _downloadRecord == null ? defaultValue : DownloaderControl.GetDWord(_downloadRecord, name, defaultValue);
        }

        private unsafe string GetString(string name)
        {
            return _downloadRecord == null ? string.Empty : DownloaderControl.GetString(_downloadRecord, name);
        }

        // copies the file to the PSP's memory stick: the folder the PSPFolder setting names, in the folder of the file's type
        public void TransferToPSP()
        {
            if (!IsPSPFile)
                return;

            string folder = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["PSPFolder"]), _pspFolders[(int)PSPFileType]);
            System.IO.Directory.CreateDirectory(folder);
            File.Copy(GetRunFilePath(), Path.Combine(folder, Filename), true);
        }

        // the engine reports that more bytes came in
        internal void OnUpdateProgress()
        {
            ulong total = BytesTotal;
            ulong received = BytesReceived;
            uint rate = DataRate;
            _remainingSeconds = rate == 0 || received >= total ? 0 : (uint)((total - received) / rate);
            _isWaitingInLine = _detailedState == DetailedStateEnum.stateWaitInLine_Active;

            NotifyPropertyChanged("BytesReceived");
            NotifyPropertyChanged("DataRate");
            NotifyPropertyChanged("RemainingSeconds");
        }
    }
}
