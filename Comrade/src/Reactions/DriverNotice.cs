/*
 * Builds a dismissible notice that recommends a newer display driver, backed by a seen/dismissed
 * record kept in the profile options. CreateNotice reads that record and copies its seen flag into
 * the new notice. Later changes to Seen or Dismissed write a fresh record back before the base
 * handler runs, and Notice hands the instance to the UI event that shows it.
 */
using System;
using System.Windows.Forms;

namespace Comrade.Reactions
{
    public class DriverNotice : NoticeBase
    {
        string _description;
        string _version;

        /// <summary>
        /// Returns null when the stored record is dismissed, so callers must check for null before
        /// showing the notice.
        /// </summary>
        public static DriverNotice CreateNotice(string description, string version)
        {
            NoticeRecord record = App.ProfileOptions.NvidiaDriverNotice;
            if (record.Dismissed)
                return null;

            return new DriverNotice(description, version) { _seen = record.Seen };
        }

        string _downloadURL = "http://www.nvidia.com/Download/index.aspx?lang=en-us";

        protected DriverNotice(string description, string version)
            : base("Update", false, null)
        {
            _description = description;
            _version = version;
        }

        public string DownloadURL { get { return _downloadURL; } }

        protected override void OnPropertyChanged(string property)
        {
            if (property == "Seen" || property == "Dismissed")
            {
                // Builds a whole new record holding both current flags, so it replaces the stored
                // one instead of being merged with it.
                NoticeRecord record = new NoticeRecord();
                record.Seen = Seen;
                record.Dismissed = Dismissed;

                App.ProfileOptions.NvidiaDriverNotice = record;
            }

            // Runs after the record is saved, so the profile already holds the new state when the
            // base handling runs.
            base.OnPropertyChanged(property);
        }

        public override string Title
        {
            get { return "Recommended Update"; }
        }

        public override string Details
        {
            get { return String.Format("For optimal performance, we recommend you have a driver version newer than {0}.", DisplayDriverCheck.NVIDIA_MIN_VERSION_DISPLAY); }
        }

        public override string Description
        {
            get { return "Updated Display Driver for: " + _description; }
        }

        public override void Notice()
        {
            UIEvents.OnShowNotice(this);
        }
    }
}
