/*
 * WPF application entry point that lets only one instance run and forwards a second launch's
 * command line to the running instance. It then shows a splash screen and checks for updates
 * before building the shared ApplicationState. Startup ends in Start, which runs either when the
 * update check reports no patch or when the update window closes without a mandatory patch.
 * Command lines that arrive before the state is initialized are queued and replayed by Start.
 * Later command lines can switch the logged-in account or queue a download.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Windows.Forms;
using BelbeTia.Core;
using BelbeTia.Downloader;
using BelbeTia.Services;
using System.Threading;
using BelbeTia.Controls.WPF;
using Comrade;
using Comrade.UI.WPF;

namespace Comrade.UI.WPF
{
    using System.Collections.Generic;
    using System.Threading;
    using System.Windows;
    using System.Windows.Threading;
    using BelbeTia.Controls.WPF;
    using BelbeTia.Core;
    using BelbeTia.Core.Threading;
    using BelbeTia.Downloader;
    using BelbeTia.Presence;
    using BelbeTia.Services;
    using System;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Collections.Specialized;

    public partial class App : Application, System.ComponentModel.INotifyPropertyChanged
    {

        #region Application State

        /// <summary>
        /// Created in OnStartup only in the first instance; it supplies the version checker, the
        /// parsed startup command line and the synchronizing object.
        /// </summary>
        private ApplicationSetup appSetup = null;

        /// <summary>
        /// Stays null until Start runs, and Start uses it as its guard against running twice;
        /// OnExit resets it to null.
        /// </summary>
        private static ApplicationState state = null;

        /// <summary>
        /// One-shot timer that shows the update window if the update check gives no result in time;
        /// it is null once killed.
        /// </summary>
        private System.Timers.Timer takingTooLong = null;

        /// <summary>
        /// Non-null only while the update window is open, so ShowUpdateWindow does not create a
        /// second one.
        /// </summary>
        private UpdateCheckWindow updateWindow = null;

        public static SingleProgramInstance SingleInstance
        {
            get
            {
                return spi;
            }
        }

        public static ApplicationState State { get { return state; } }

        /// <summary>
        /// Returns the first window in Windows whose IsActive is set, or null when no window of
        /// this application has focus.
        /// </summary>
        public Window ActiveWindow
        {
            get
            {
                foreach (Window wnd in Windows)
                {
                    if (wnd.IsActive)
                        return wnd;
                }

                return null;
            }
        }

        /// <summary>
        /// Created lazily by the first command line that arrives before initialization; Start
        /// replays it and then sets it back to null.
        /// </summary>
        private StringCollection cmdLines = null;

        private static SingleProgramInstance spi = null;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // check for single instance app
            spi = new SingleProgramInstance();
            spi.DataReceived += new BelbeTia.Core.DataReceivedEventHandler(spi_DataReceived);
            spi.SetFirstInstance("iluvBelbeTia");

            // A later instance hands its full command line to the running one and quits;
            // everything below runs only in the first instance.
            if (!spi.IsSingleInstance)
            {
                // lets bring old instance to the front
                spi.RaiseOtherProcess(Environment.CommandLine);
                Shutdown();
            }
            else
            {
                CrashHandler.SetProductInformation(10489, "Comrade", Versioning.VER_UNIQUEID, Versioning.VER_DISTID);

                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CrashHandler.UnhandledExceptionHandler);

                DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(CrashHandler.DispatcherUnhandledExceptionHandler);

                // Closing the splash or update window would otherwise end the process before the
                // main UI exists, so the application exits only through explicit Shutdown calls.
                ShutdownMode = ShutdownMode.OnExplicitShutdown;

                try
                {                    
                    Comrade.UI.WPF.UIEventHandlers.ShowSplash();                                        
                }
                catch (TypeInitializationException)
                {
                    Form requiredDotNet = new DotNetRequiredForm();
                    requiredDotNet.ShowDialog();
                    Environment.Exit(0);
                }
                appSetup = new ApplicationSetup();
                // The hidden form serves as the synchronizing object; the timer below reuses it so
                // its Elapsed handler runs on that object's thread and not on a pool thread.
                appSetup.SynchronizingObject = new HiddenForm("ComradeSynchronizer");
                appSetup.Initialize(e.Args);
                appSetup.Versioning.StateChanged += new EventHandler(Versioning_StateChanged);
                BelbeTia.Controls.WPF.Skinning.SkinChanged += new EventHandler(Skinning_SkinChanged);
                BelbeTia.Controls.WPF.Skinning.CurrentName = Options.Instance.Skin;
                
                // Started before CheckForUpdates; if no PatchState.HaveResults arrives within 3000
                // ms, the update window is shown non-forced.
                takingTooLong = new System.Timers.Timer();
                takingTooLong.Interval = 3000;
                takingTooLong.AutoReset = false;
                takingTooLong.SynchronizingObject = appSetup.SynchronizingObject;
                takingTooLong.Elapsed += new System.Timers.ElapsedEventHandler(takingTooLong_Elapsed);
                takingTooLong.Start();
                appSetup.CheckForUpdates();
            }
        }

        private void spi_DataReceived(object sender, DataReceivedEventArgs e)
        {
            // Before Start has built an initialized state there is nothing to act on, so the line
            // is kept for Start to replay in arrival order.
            if (state != null && state.Initialized)
            {
                processCmdLine(e.Data);
            }
            else
            {
                if (cmdLines == null)
                    cmdLines = new StringCollection();
                cmdLines.Add(e.Data);
            }
        }

        private void processCmdLine(String args)
        {
            CommandLine cmdLine = new CommandLine(args);

            if (state.Connection == null || state.Connection.ConnectedProfile == null || (!String.IsNullOrEmpty(cmdLine.Login) && string.Compare(cmdLine.Login, state.Connection.ConnectedProfile.Email, true) != 0 && string.Compare(cmdLine.Login, state.Connection.ConnectedProfile.UniqueNick, true) != 0))
            {
                ApplicationState.Instance.SaveProtocol(cmdLine.Login, cmdLine.ProtocolString);
                SwitchLogin(cmdLine.Login, cmdLine.Password, cmdLine);
            }
            else if (cmdLine.DownloadProtocol != null)
            {
                Queue.Add(cmdLine.DownloadProtocol, ApplicationState.Instance.Connection.ConnectedUserID);
                ApplicationState.Instance.DownloadQueueCheck(cmdLine.DownloadProtocol.FileId);
            }

        }

        void Skinning_SkinChanged(object sender, EventArgs e)
        {
            Options.Instance.Skin = BelbeTia.Controls.WPF.Skinning.CurrentName;
        }

        private void takingTooLong_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // An Elapsed event can still be delivered after the timer was stopped and disposed;
            // the null field marks that case so the window is not shown late.
            if (takingTooLong == null) return;
            
            ShowUpdateWindow(false);
        }

        private void killTakingTooLongTimer()
        {
            if (takingTooLong != null)
            {
                takingTooLong.Stop();
                takingTooLong.Dispose();
                takingTooLong = null;
            }
        }

        internal void ShowUpdateWindow(bool force)
        {
            // Always closes the splash, even when an update window is already open.
            Comrade.UI.WPF.UIEventHandlers.CloseSplash();
            if (updateWindow != null)
            {
                // if this is a mandatory update then it gets forced
                // to the front, else do nothing.
                if (force)
                    updateWindow.Activate();
            }
            else
            {
                // With the window about to be shown, the timeout is no longer needed.
                killTakingTooLongTimer();
                updateWindow = new UpdateCheckWindow(appSetup.Versioning, force);
                updateWindow.Closed += new EventHandler(updateWindow_Closed);
                // if its not the first window then set it's owner, else show it as a TopMost.
                if (Application.Current.MainWindow != updateWindow)
                    updateWindow.Owner = Current.MainWindow;

                WpfHelper.ShowBehindGameOrMakeTopWindow(updateWindow);
                // The update window's handle is registered with the single-instance object.
                spi.SetFirstInstance(updateWindow.Handle);
            }
        }


        void Versioning_StateChanged(object sender, EventArgs e)
        {
            // Only the final state matters; intermediate states are ignored and the handler stays
            // subscribed until then.
            if (appSetup.Versioning.State == PatchState.HaveResults)
            {
                // we got our response, no more state changes are needed
                appSetup.Versioning.StateChanged -= Versioning_StateChanged;

                if (appSetup.Versioning.PatchAvailable)
                {
                    // Non-forced: if the timeout already opened the window, this call does
                    // nothing.
                    ShowUpdateWindow(false);
                }
                else
                {                    
                    Start();
                }
            }
        }

        private void updateWindow_Closed(object sender, EventArgs e)
        {
            // A declined patch continues normally unless it is mandatory; an accepted patch always
            // ends this process.
            if (updateWindow.PatchAccepted == false)
            {
                if (appSetup.Versioning.PatchAvailable && appSetup.Versioning.PatchMandatory)
                    Shutdown();
                else
                    Start();
            }
            else
            {
                Shutdown();
            }
            // The handler is detached and the field cleared after the branches above, so a later
            // ShowUpdateWindow call creates a fresh window.
            updateWindow.Closed -= updateWindow_Closed;
            updateWindow = null;
        }

        private void Start()
        {
            // If the application state is already initialized, just return
            if (state != null)
                return;

            killTakingTooLongTimer();

            // State is built only after the update check has settled, and events are wired before
            // state.Start.
            state = new ApplicationState(appSetup);

            UIEventHandlers.WireEvents(true);

            state.Start();

            // A broken comrade: protocol key is repaired only when the player agrees.
            string exePath = System.Reflection.Assembly.GetEntryAssembly().Location;
            // The check and any repair use the entry assembly's location; repair happens only if
            // the dialog's Fix flag is set.
            if (!RegistryKeyCheck.CheckRegistryKeys(exePath))
            {
                RegistryChangeWindow registryWindow = new RegistryChangeWindow();
                registryWindow.ShowDialog();
                if (registryWindow.Fix)
                    RegistryKeyCheck.FixRegistryKeys(exePath);
            }

            // The program's icon stays in the notification area while it runs; the pointer on it shows the tray tooltip.
            BelbeTia.Core.Win32.NotifyControl.Show(System.Drawing.Icon.ExtractAssociatedIcon(exePath), delegate { UIEvents.OnShowUI(UIEvents.UIScreen.Toaster, null); });

            // Saves the protocol from the first instance's own command line only when both a
            // protocol string and a login are present; it is consumed afterwards either way.
            if (appSetup.CommandLine.ProtocolString != null && !String.IsNullOrEmpty(appSetup.CommandLine.Login))
                ApplicationState.Instance.SaveProtocol(appSetup.CommandLine.Login, appSetup.CommandLine.ProtocolString);

            appSetup.CommandLine.ConsumeProtocol();

            // Lines queued by spi_DataReceived are processed now, oldest first.
            if (cmdLines != null)
            {
                foreach (string args in cmdLines)
                    processCmdLine(args);

                cmdLines = null;
            }

            // The backing field is static, but the change is raised on this instance.
            OnPropertyChanged("State");
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Teardown mirrors OnStartup: the tray icon is hidden, the state is shut down and the
            // crash handlers are removed.
            base.OnExit(e);
            BelbeTia.Core.Win32.NotifyControl.Hide();

            if (state != null)
            {
                state.Shutdown();
                state = null;
                OnPropertyChanged("State");
            }

            // A new delegate with the same static method equals the one added, so -= removes the
            // original subscription.
            AppDomain.CurrentDomain.UnhandledException -= new UnhandledExceptionEventHandler(CrashHandler.UnhandledExceptionHandler);

            DispatcherUnhandledException -= new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(CrashHandler.DispatcherUnhandledExceptionHandler);

            // Null in an instance that never got this far; setting it to null after Dispose keeps
            // a second OnExit from disposing twice.
            if (spi != null)
            {
                spi.Dispose();
                spi = null;
            }

        }

        #endregion

        #region INotifyPropertyChanged

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event only if a handler is attached.
        /// </summary>
        private void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(property));
        }

        #endregion

        private void SwitchLogin(String login, string password, CommandLine commandline)
        {
            // Does nothing until the application state exists and is initialized.
            if (state == null || !state.Initialized)
                return;

            state.ShowMainWindow(false);

            // Captured before logging off and passed to OnSwitchLogin.
            bool connected = (state.Connection.ConnectedProfile != null);

            // if we're connected, confirm switch with user first
            if (connected)
            {
                TaskDialog task = new TaskDialog();
                task.Owner = this.MainWindow;
                ImageSource image = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Warning.Handle, new Int32Rect(0, 0, 32, 32), BitmapSizeOptions.FromEmptyOptions());
                task.MainImage = image;
                task.Title = "Switch Login";
                task.Summary = "To continue, you must login with the account that is associated with your downloads";
                String account = login;

                // Shows the download's nick instead of the login only when the download protocol
                // carries both a nick and a ticket.
                if (commandline.DownloadProtocol != null && !String.IsNullOrEmpty(commandline.DownloadProtocol.Nick)
                    && !String.IsNullOrEmpty(commandline.DownloadProtocol.Ticket))
                {
                    account = commandline.DownloadProtocol.Nick;
                }

                task.Description = "Reconnect using account: " + account;
                TaskDialogButton okButton = new TaskDialogButton("Reconnect");
                TaskDialogButton noButton = new TaskDialogButton("Cancel");
                okButton.IsDefault = true;
                task.Options.Add(okButton);
                task.Options.Add(noButton);
                var result = task.ShowDialog();
                // Cancels unless the dialog returned true and the Reconnect button was the chosen
                // option; closing the dialog or picking Cancel leaves the current session alone.
                if (result == null || !(bool)result || task.SelectedOption != okButton)
                    return;
            }

            // Assigned before logging off, so the new command line is in place for the relogin.
            state.CommandLine = commandline;

            // first logoff, then make the user relogin
            if (state.LogOff())
            {
                // Blocks here while pumping Windows messages, so UI-thread work can continue until
                // the connection reaches Uninitialized; there is no timeout.
                while (state.Connection.State != BelbeTia.Presence.ConnectionState.Uninitialized)
                    System.Windows.Forms.Application.DoEvents();

                UIEvents.OnSwitchLogin(connected);
            }
        }
    }
}
