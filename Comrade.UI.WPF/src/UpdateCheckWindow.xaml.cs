/*
 * Mirrors a Versioning object's patch check, download and install through bindable properties, and
 * lets the user install or cancel. Every Versioning event passes through updateState, which copies
 * the patch flags and state, derives CanInstall, IsBusy and Status, and runs a two-second timer
 * only while a check is in progress. Install either applies a ready patch and closes the window,
 * or starts a download and records acceptance so that PatchReadyChanged applies the patch later.
 * Handlers are attached in the constructor and detached only when a close goes ahead.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using BelbeTia.Controls.WPF;
using BelbeTia.Core.Reactions;

namespace Comrade.UI.WPF
{
    /// <summary>
    /// Interaction logic for UpdateCheckWindow.xaml
    /// </summary>
    public partial class UpdateCheckWindow : SkinnedWindow, INotifyPropertyChanged
    {
        /// <summary>
        /// This is the source of all patch state. It is set once in the constructor and read by
        /// every handler.
        /// </summary>
        private Versioning versioning;

        public UpdateCheckWindow(Versioning v, bool force)
        {
            versioning = v;
            this.force = force;
            // SetSeen is called for the application-update notice type only when the shared
            // application state exists.
            if(ApplicationState.Instance != null)
                ApplicationState.Instance.Notices.SetSeen(typeof(Comrade.Reactions.ApplicationUpdateNotice), null, true);
            
            InitializeComponent();

            // The timer has to exist before wireEvents attaches its Tick handler and before
            // updateState can start it.
            checkingTimer = new System.Windows.Threading.DispatcherTimer();
            checkingTimer.Interval = TimeSpan.FromSeconds(2);
            
            wireEvents(true);
            // An initial sync, so the bindings show the current state before any Versioning event
            // arrives.
            updateState();
        }

        #region Bindables

        /// <summary>
        /// Each bindable property below raises PropertyChanged only when its value actually
        /// changes. The setters are private, so only updateState, the timer and the handlers change
        /// them.
        /// </summary>
        private double progress = 0;
        public double Progress
        {
            get { return progress; }
            private set
            {
                if (progress == value) return;
                progress = value;
                OnPropertyChanged("Progress");
            }
        }

        private string progressText = String.Empty;
        public string ProgressText
        {
            get { return progressText; }
            private set
            {
                if (progressText == value) return;
                progressText = value;
                OnPropertyChanged("ProgressText");
            }
        }

        private string status = String.Empty;
        public string Status
        {
            get { return status; }
            private set
            {
                if (status == value) return;
                status = value;
                OnPropertyChanged("Status");
            }
        }

        private bool mandatory = true;
        public bool Mandatory
        {
            get { return mandatory; }
            private set
            {
                if (mandatory == value) return;
                mandatory = value;
                OnPropertyChanged("Mandatory");
            }
        }

        private PatchState state = default(PatchState);
        public PatchState State
        {
            get { return state; }
            private set
            {
                if (state == value) return;
                state = value;
                OnPropertyChanged("State");
            }
        }

        private bool patchAvailable = false;
        public bool PatchAvailable
        {
            get { return patchAvailable; }
            private set
            {
                if (patchAvailable == value) return;
                patchAvailable = value;
                OnPropertyChanged("PatchAvailable");
            }
        }

        private bool patchReady = false;
        public bool PatchReady
        {
            get { return patchReady; }
            private set
            {
                if (patchReady == value) return;
                patchReady = value;
                OnPropertyChanged("PatchReady");
            }
        }

        private bool canInstall = false;
        public bool CanInstall
        {
            get { return canInstall; }
            private set
            {
                if (canInstall == value) return;
                canInstall = value;
                OnPropertyChanged("CanInstall");
            }
        }

        /// <summary>
        /// Set only by Cancel. After the window has closed, it still tells the re-added progress
        /// handler to cancel the download.
        /// </summary>
        private bool cancelled = false;
        public bool Cancelled
        {
            get { return cancelled; }
            private set
            {
                if (cancelled == value) return;
                cancelled = value;
                OnPropertyChanged("Cancelled");
            }
        }

        /// <summary>
        /// Set by Install. While it is true, CanInstall is false, and a PatchReadyChanged that
        /// reports the patch ready applies it and closes the window.
        /// </summary>
        private bool patchAccepted = false;
        public bool PatchAccepted
        {
            get { return patchAccepted; }
            private set
            {
                if (patchAccepted == value) return;
                patchAccepted = value;
                OnPropertyChanged("PatchAccepted");
            }
        }

        private bool isBusy = false;
        public bool IsBusy
        {
            get { return isBusy; }
            private set
            {
                if (isBusy == value) return;
                isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string property)
        {
            if (PropertyChanged == null) return;
            PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        #endregion

        /// <summary>
        /// Handlers are removed and the timer stopped only if the close goes ahead. A cancelled
        /// close leaves the window open and still listening. A download that Cancel closed the
        /// window on keeps the progress handler until its next progress, which it cancels.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            if (!e.Cancel)
            {
                wireEvents(false);
                checkingTimer.Stop();
                // wireEvents(false) has just removed the progress handler, so it is added back
                // only for a download the user cancelled. Its next call cancels that download.
                if (Cancelled && versioning.State == PatchState.Downloading)
                    versioning.DownloadProgress += new DownloadProgressEventHandler(versioning_DownloadProgress);
            }
        }

        /// <summary>
        /// Adds or removes the same seven handlers. Removing with a new delegate instance works
        /// because delegates compare equal by target and method.
        /// </summary>
        private void wireEvents(bool connect)
        {
            if (connect)
            {
                Loaded += new RoutedEventHandler(UpdateCheckWindow_Loaded);
                versioning.DownloadProgress += new DownloadProgressEventHandler(versioning_DownloadProgress);
                versioning.ErrorStateChanged += new EventHandler(versioning_ErrorStateChanged);
                versioning.PatchAvailableChanged += new EventHandler(versioning_PatchAvailableChanged);
                versioning.PatchReadyChanged += new EventHandler(versioning_PatchReadyChanged);
                versioning.StateChanged += new EventHandler(versioning_StateChanged);
                checkingTimer.Tick += new EventHandler(checkingTimer_Tick);
            }
            else
            {
                Loaded -= new RoutedEventHandler(UpdateCheckWindow_Loaded);
                versioning.DownloadProgress -= new DownloadProgressEventHandler(versioning_DownloadProgress);
                versioning.ErrorStateChanged -= new EventHandler(versioning_ErrorStateChanged);
                versioning.PatchAvailableChanged -= new EventHandler(versioning_PatchAvailableChanged);
                versioning.PatchReadyChanged -= new EventHandler(versioning_PatchReadyChanged);
                versioning.StateChanged -= new EventHandler(versioning_StateChanged);
                checkingTimer.Tick -= new EventHandler(checkingTimer_Tick);
            }
        }
        
        private void UpdateCheckWindow_Loaded(object sender, RoutedEventArgs e)
        {
            EnsureVisible();
        }

        private void updateState()
        {
            if (versioning == null) return;
            PatchAvailable = versioning.PatchAvailable;
            PatchReady = versioning.PatchReady;
            Mandatory = versioning.PatchMandatory;
            State = versioning.State;
            // CanInstall is derived, not stored by Install. For example, with a patch available in
            // the Downloading state, CanInstall is true until Install sets PatchAccepted, and it
            // turns false on the next updateState. The Installing state always makes it false.
            CanInstall = PatchAvailable && State != PatchState.Installing && !PatchAccepted;
            IsBusy = versioning.State == PatchState.Downloading || versioning.State == PatchState.Checking;
            if (versioning.State == PatchState.Checking)
            {
                checkingTimer.Start();
                // Called immediately so the bar shows a value without waiting for the first
                // two-second tick.
                updateCheckingProgress();
            }
            else
            {
                checkingTimer.Stop();
            }
            Status = getStatus();
        }

        private void updateCheckingProgress()
        {
            if (versioning.State == PatchState.Checking)
            {
                // Progress is the elapsed seconds modulo 100: 37 seconds after the check began
                // gives 37, and 130 seconds gives 30. With the two-second timer the bar climbs by
                // about 2 per tick and wraps back at 100.
                TimeSpan elapsed = DateTime.Now - versioning.CheckingStartTime;
                // fake progress to just increase from 0 to 100 repeatedly
                Progress = elapsed.TotalSeconds % 100;
                ProgressText = "Working...";
            }
        }

        private void checkingTimer_Tick(object sender, EventArgs e)
        {
            updateCheckingProgress();
        }

        private string getStatus()
        {
            // Idle covers both outcomes of a check. A patch available is formatted with PatchName
            // into the mandatory or optional message. Any state not listed here gives an empty
            // status.
            switch (versioning.State)
            {
                case PatchState.Idle:
                    if (versioning.PatchAvailable)
                    {
                        return versioning.PatchMandatory ? String.Format(Comrade.Properties.Resources.PatchMandatory, versioning.PatchName) : String.Format(Comrade.Properties.Resources.PatchAvailable, versioning.PatchName);
                    }
                    else
                        return Comrade.Properties.Resources.PatchNotAvailable;

                case PatchState.Checking:
                    return Comrade.Properties.Resources.PatchChecking;

                case PatchState.CheckComplete:
                    return Comrade.Properties.Resources.PatchCheckComplete;                  

                case PatchState.Downloading:
                    return Comrade.Properties.Resources.PatchDownloading;

                case PatchState.DownloadingComplete:
                    return Comrade.Properties.Resources.PatchDownloadingComplete;

                case PatchState.Installing:
                    return Comrade.Properties.Resources.PatchInstalling;
            }
            return String.Empty;
        }

        private void versioning_StateChanged(object sender, EventArgs e)
        {
            updateState();
            // auto-close the window if manually checking for an update and finding none available
            if (!force && versioning.State == PatchState.Idle && !versioning.PatchAvailable)
            {
                // Close runs OnClosing, which detaches every handler and stops the timer.
                this.Close();
            }
        }

        private void versioning_PatchReadyChanged(object sender, EventArgs e)
        {
            updateState();
            // This completes an Install pressed before the patch was ready. Install set
            // PatchAccepted and started the download; when Versioning reports the patch ready, it
            // is applied here and the window closes.
            if (versioning.PatchReady && PatchAccepted)
            {
                versioning.ApplyPatch();
                this.Close();
            }
        }

        private void versioning_PatchAvailableChanged(object sender, EventArgs e)
        {
            updateState();
        }

        private void versioning_ErrorStateChanged(object sender, EventArgs e)
        {
            updateState();
        }

        private void versioning_DownloadProgress(object sender, DownloadProgressEventArgs e)
        {
            Progress = e.PctComplete;
            // For example, a PctComplete of 40 sets the bar to 40, and the text begins with '40%
            // Complete'.
            ProgressText = string.Format("{0}% Complete -- Estimated Time Remaining: {1}", e.PctComplete, e.TimeRemaining.ToString());
            updateState();
            // Setting e.Cancel passes the cancellation back to Versioning. The handler then
            // detaches itself, and this is the only removal of the copy added back in OnClosing.
            if (Cancelled)
            {
                e.Cancel = true;
                versioning.DownloadProgress -= new DownloadProgressEventHandler(versioning_DownloadProgress);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Cancelled is set before Close so that OnClosing sees it while a download is running.
            // Clearing PatchAccepted stops a later ready patch from being applied if the window
            // stays open.
            Cancelled = true;
            PatchAccepted = false;
            this.Close();
        }

        private void InstallButton_Click(object sender, RoutedEventArgs e)
        {
            PatchAccepted = true;
            // A ready patch is applied at once. Otherwise a download starts only when a patch is
            // available and a download is required. If neither holds, the click only records
            // acceptance.
            if (versioning.PatchReady)
            {
                versioning.ApplyPatch();                
                this.Close();
            }
            else if (versioning.PatchAvailable && versioning.DownloadRequired && !versioning.PatchReady)
            {
                versioning.DownloadPatch();
            }
        }

        private System.Windows.Threading.DispatcherTimer checkingTimer = null;
        /// <summary>
        /// When false, a state change to Idle with no patch available closes the window
        /// automatically.
        /// </summary>
        private bool force = false;
    }
}
