/*
 * Modal window that checks a service for a patch and offers to download it. Setting Service starts
 * the check: a ServicePatcher is created, and whichever comes first of its UpdateChecked event or
 * a 15-second timer completes the check. Completion sets State to NoPatch or Patch from the
 * patcher's info, its mandatory flag and IgnorePatch; in the Patch case it also fills PatchInfo
 * and the info URL. The buttons open that URL, run the Patch download command, or cancel. Closing
 * stops a running timer.
 */
namespace Comrade.UI.WPF
{
    using Comrade.UI.WPF.SmartMatch;
    using BelbeTia.DWL;
    using BelbeTia.Presence;
    using BelbeTia.Servers;
    using BelbeTia.Services;
    using System;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Interop;
    using System.Windows.Threading;

    public partial class ServicePatchWindow : BelbeTia.Controls.WPF.SkinnedWindow
    {
        private DispatcherTimer _timer;
        private ServicePatcher _patcher;
        /// <summary>
        /// Seconds to wait for UpdateChecked before the check is completed with whatever info the
        /// patcher holds.
        /// </summary>
        private const int TIMEOUT = 15;
        private string downloadURL;
        private string infoUrl;

        public static readonly DependencyProperty PatchInfoProperty = DependencyProperty.Register("PatchInfo",
            typeof(PatchInfo), typeof(ServicePatchWindow), new PropertyMetadata(OnPatchInfoChanged));
        public static readonly DependencyProperty StateProperty = DependencyProperty.Register("State",
            typeof(string), typeof(ServicePatchWindow));
        public static readonly DependencyProperty ServiceProperty = DependencyProperty.Register("Service",
            typeof(Service), typeof(ServicePatchWindow), new PropertyMetadata(OnServiceChanged));
        public static readonly DependencyProperty IgnorePatchProperty = DependencyProperty.Register("IgnorePatch",
            typeof(bool), typeof(ServicePatchWindow));
        /// <summary>
        /// States are published through State as their enum names, as strings.
        /// </summary>
        public enum CheckState
        {
            Checking,
            NoPatch,
            Patch,
            Cancel,
        }

        private delegate void VoidDelegate();

        public PatchInfo PatchInfo
        {
            get { return (PatchInfo)GetValue(ServicePatchWindow.PatchInfoProperty); }
            set { SetValue(ServicePatchWindow.PatchInfoProperty, value); }
        }

        private static void OnPatchInfoChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ServicePatchWindow window = d as ServicePatchWindow;
        }

        public string State
        {
            get { return (string)GetValue(ServicePatchWindow.StateProperty); }
            private set { SetValue(ServicePatchWindow.StateProperty, value); }
        }

        public Service Service
        {
            get { return (Service)GetValue(ServicePatchWindow.ServiceProperty); }
            set { SetValue(ServicePatchWindow.ServiceProperty, value); }
        }

        private static void OnServiceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ServicePatchWindow window = d as ServicePatchWindow;
            if ((e.NewValue as Service) != null)
                window.StartPatchCheck();
        }

        public bool IgnorePatch
        {
            get { return (bool)GetValue(ServicePatchWindow.IgnorePatchProperty); }
            set { SetValue(ServicePatchWindow.IgnorePatchProperty, value); }
        }

        /// <summary>
        /// Assigning Service starts the patch check before the window is shown; ShowDialog then
        /// blocks until the window closes.
        /// </summary>
        public static void Show(Service service)
        {
            ServicePatchWindow window = new ServicePatchWindow();
            window.Owner = Application.Current.MainWindow;
            window.Service = service;
            window.ShowDialog();
        }

        public ServicePatchWindow()
        {
            InitializeComponent();
        }

        private void Patches_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }
        
        private void StartPatchCheck()
        {
            State = CheckState.Checking.ToString();
            _patcher = new ServicePatcher(Service);

            _timer = new DispatcherTimer();
            _timer.Tick += timer_Tick;
            _timer.Interval = new TimeSpan(0, 0, TIMEOUT);
            _timer.Tag = _patcher;
            _timer.Start();
            // Both the event path and the timer path end in serviceCheckComplete.
            _patcher.UpdateChecked += serviceCheckComplete;
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // On timeout the timer is stopped and the check completes with a null argument, so
            // update reads the patcher stored in _patcher.
            cancelTimer();
            serviceCheckComplete(null);
        }

        private void cancelTimer()
        {
            _timer.Tick -= timer_Tick;
            _timer.Stop();
            _timer = null;
        }

        private void serviceCheckComplete(ServicePatcher patcher)
        {
            // A real completion detaches the handler so later events are ignored, and stops the
            // timer unless the timeout has already fired.
            if (patcher != null)
            {
                patcher.UpdateChecked -= serviceCheckComplete;
                _patcher = patcher;
                if (_timer != null)
                    cancelTimer();
            }

            update();
            updateIgnoreState();
        }

        private void update()
        {
            // No patcher, no info, or info marked IsNull all mean no patch.
            if (_patcher == null || _patcher.Info == null || _patcher.Info.IsNull)
            {
                this.State = Comrade.UI.WPF.ServicePatchWindow.CheckState.NoPatch.ToString();
            }
            else if (_patcher.Info.IsMandatory || !IgnorePatch)
            {
                this.State = Comrade.UI.WPF.ServicePatchWindow.CheckState.Patch.ToString();
                PatchInfo = _patcher.Info;
                infoUrl = Service.InfoURL;
            }
            else
                this.State = Comrade.UI.WPF.ServicePatchWindow.CheckState.NoPatch.ToString();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Stops a running timer, whatever the state (Cancel sets its own), so that its tick
            // cannot complete the check after the window has closed.
            if (_timer != null && _timer.IsEnabled)
            {
                cancelTimer();
            }
            base.OnClosing(e);
        }

        private void updateIgnoreState()
        {
        }

        private void info_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing until a Patch result has set infoUrl.
            if (!string.IsNullOrEmpty(infoUrl))
                ApplicationState.GotoURL(infoUrl);
        }

        /// <summary>
        /// The patch of the game's library item is downloaded through the Patch command.
        /// </summary>
        private void download_Click(object sender, RoutedEventArgs e)
        {
            DownloadCommands.Patch.Execute(App.State.DigitalLibraryManager.Find(Service), this);
            Close();
        }

        private void cancel_Click(object sender, RoutedEventArgs e)
        {
            // Cancel is written to State before the window closes, so State still reads Cancel
            // afterwards.
            State = CheckState.Cancel.ToString();
            Close();
        }
    }
}
