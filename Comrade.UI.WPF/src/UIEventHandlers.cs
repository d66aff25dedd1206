/*
 * Connects application-wide UI events to window actions through one static class. WireEvents
 * subscribes or unsubscribes every handler; the handlers open dialogs, route requests to the home
 * window or the chat manager, or retry downloads. Each ready-state change swaps the application's
 * main window between the login window and the main window. The swap moves the closing handlers to
 * the new window, creates the toaster on entering the login state, and closes the old window last.
 * Closing the main window can be vetoed while exit or log-off is not allowed. Once it has closed,
 * the toaster is unhooked and the application shuts down.
 */
using System;
using System.Collections.Generic;
using System.Windows.Interop;
using System.Runtime.InteropServices;

using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;

using BelbeTia.Core.Win32;
using BelbeTia.Downloader;

using BelbeTia.Controls.WPF;
using Comrade.UI.WPF;
using BelbeTia.Services;
using Comrade.Reactions;

namespace Comrade.UI.WPF
{
    class UIEventHandlers
    {
        /// <summary>
        /// Created the first time the login state is reached, and released and set back to null
        /// when the main window closes.
        /// </summary>
        internal static Toaster popupManager = null;
        /// <summary>
        /// Shared owner of all chat windows; it is asked to close every chat window on exit.
        /// </summary>
        internal static ChatWindowManager chatWindowManager = new ChatWindowManager();
        
        /// <summary>
        /// Set by ShowSplash and cleared by CloseSplash, so a second CloseSplash call does nothing.
        /// </summary>
        static SplashScreen splash = null;
        /// <summary>
        /// Non-null only while the log-off confirmation is open. It guards UIEvents_LogOffPrompt
        /// against opening a second dialog.
        /// </summary>
        static TaskDialog logOffPromptDialog = null;
        
        internal UIEventHandlers()
        {
        }

        internal static void ShowSplash()
        {
            // Show(false) turns off automatic closing, so the splash stays up until CloseSplash
            // closes it when a window is swapped in.
            splash = new SplashScreen("Images/comradeLogo800x400.png");
            splash.Show(false);
        }
        internal static void CloseSplash()
        {
            if (splash == null) return;
            // A zero fade time removes the splash immediately.
            splash.Close(TimeSpan.FromTicks(0));
            splash = null;
        }

        /// <summary>
        /// Pass true to attach every handler and false to detach them. Detaching builds new
        /// delegates to the same static methods; these match the attached ones because delegate
        /// equality compares method and target. Calling with true twice would attach each handler
        /// twice.
        /// </summary>
        internal static void WireEvents(bool connect)
        {
            if (connect)
            {
                App.State.ReadyStateChanged += new EventHandler(state_ReadyStateChanged);
                UIEvents.ShowMainWindow += new UIEvents.ShowMainWindowEventHandler(UIEvents_ShowMainWindow);
                UIEvents.ExitApplication += new EventHandler(UIEvents_ExitApplication);
                UIEvents.LogOffPrompt += new UIEvents.LogOffPromptEventHandler(UIEvents_LogOffPrompt);
                UIEvents.SwitchLogin += new UIEvents.SwitchLoginEventHandler(UIEvents_SwitchLogin);
                UIEvents.ShowBuddyAuthorization += new UIEvents.ShowBuddyAuthorizationEventHandler(UIEvents_ShowBuddyAuthorization);
                UIEvents.ShowBuddyChat += new UIEvents.ShowBuddyChatEventHandler(UIEvents_ShowBuddyChat);
                UIEvents.SoundNewMessage += new UIEvents.SoundNewMessageEventHandler(UIEvents_SoundNewMessage);
                UIEvents.ShowUpdateCheck += new UIEvents.ShowUpdateCheckEventHandler(UIEvents_ShowUpdateCheck);
                UIEvents.ShowUI += new UIEvents.ShowUIEventHandler(UIEvents_ShowUI);
                UIEvents.ShowRequestComrade += new UIEvents.ShowRequestComradeEventHandler(UIEvents_ShowRequestComrade);
                UIEvents.PatchNoticeAction += new UIEvents.PatchNoticeActionEventHandler(UIEvents_PatchNoticeAction);
                UIEvents.ShowPlayerInfo += new UIEvents.ShowPlayerInfoEventHandler(UIEvents_ShowPlayerInfo);
                UIEvents.ShowNotice += new UIEvents.ShowNoticeEventHandler(UIEvents_ShowNotice);
                UIEvents.ShowServiceNotInstalled += new UIEvents.ShowServiceNotInstalledEventHandler(UIEvents_ShowServiceNotInstalled);
                UIEvents.ShowDownloads += new UIEvents.ShowDownloadsEventHandler(UIEvents_Downloads);
                UIEvents.ShowFiles += new UIEvents.ShowFilesEventHandler(UIEvents_Files);
                UIEvents.ShowGames += new UIEvents.ShowGamesEventHandler(UIEvents_Games);
                UIEvents.DownloadStateChanged += new UIEvents.DownloadStateChangedEvent(UIEvents_DownloadStateChanged);
                UIEvents.InstallFailed += new UIEvents.InstallFailedEvent(UIEvents_InstallFailed);
            }
            else
            {
                App.State.ReadyStateChanged -= new EventHandler(state_ReadyStateChanged);
                UIEvents.ShowMainWindow -= new UIEvents.ShowMainWindowEventHandler(UIEvents_ShowMainWindow);
                UIEvents.ExitApplication -= new EventHandler(UIEvents_ExitApplication);
                UIEvents.LogOffPrompt -= new UIEvents.LogOffPromptEventHandler(UIEvents_LogOffPrompt);
                UIEvents.SwitchLogin -= new UIEvents.SwitchLoginEventHandler(UIEvents_SwitchLogin);
                UIEvents.ShowBuddyAuthorization -= new UIEvents.ShowBuddyAuthorizationEventHandler(UIEvents_ShowBuddyAuthorization);
                UIEvents.ShowBuddyChat -= new UIEvents.ShowBuddyChatEventHandler(UIEvents_ShowBuddyChat);
                UIEvents.SoundNewMessage -= new UIEvents.SoundNewMessageEventHandler(UIEvents_SoundNewMessage);
                UIEvents.ShowUpdateCheck -= new UIEvents.ShowUpdateCheckEventHandler(UIEvents_ShowUpdateCheck);
                UIEvents.ShowUI -= new UIEvents.ShowUIEventHandler(UIEvents_ShowUI);
                UIEvents.ShowRequestComrade -= new UIEvents.ShowRequestComradeEventHandler(UIEvents_ShowRequestComrade);
                UIEvents.PatchNoticeAction -= new UIEvents.PatchNoticeActionEventHandler(UIEvents_PatchNoticeAction);
                UIEvents.ShowPlayerInfo -= new UIEvents.ShowPlayerInfoEventHandler(UIEvents_ShowPlayerInfo);
                UIEvents.ShowNotice -= new UIEvents.ShowNoticeEventHandler(UIEvents_ShowNotice);
                UIEvents.ShowServiceNotInstalled -= new UIEvents.ShowServiceNotInstalledEventHandler(UIEvents_ShowServiceNotInstalled);
                UIEvents.ShowDownloads -= new UIEvents.ShowDownloadsEventHandler(UIEvents_Downloads);
                UIEvents.ShowFiles -= new UIEvents.ShowFilesEventHandler(UIEvents_Files);
                UIEvents.ShowGames -= new UIEvents.ShowGamesEventHandler(UIEvents_Games);
                UIEvents.DownloadStateChanged -= new UIEvents.DownloadStateChangedEvent(UIEvents_DownloadStateChanged);
                UIEvents.InstallFailed -= new UIEvents.InstallFailedEvent(UIEvents_InstallFailed);
            }
        }
        /// <summary>
        /// Setting e.Cancel stops the log-off. The prompt appears only when the profile asks for it
        /// and a download is running; otherwise the handler returns without cancelling.
        /// </summary>
        private static void UIEvents_LogOffPrompt(object sender, UIEvents.LogOffPromptEventArgs e)
        {
            // With no state, no connected profile or no options there is nothing to confirm, so
            // the log-off goes ahead.
            if (App.State == null) return;
            if (App.State.Connection.ConnectedProfile == null) return;
            if (App.State.ProfileOptions == null) return;

            // A request that arrives while the dialog is already open is cancelled rather than
            // opening a second dialog.
            if (logOffPromptDialog != null)
            {
                e.Cancel = true;
                return;
            }

            if (App.State.ProfileOptions.PromptBeforeLogOff && Queue.IsDownloading(true))
            {
                logOffPromptDialog = new TaskDialog();
                logOffPromptDialog.Title = "Confirm Log Out";

                logOffPromptDialog.Summary = "A download or File Reserve is in progress.";
                logOffPromptDialog.Description =
                    "Logging out may result in line position being lost and delivery of reserved files will be delayed until the next time you log into Comrade.";
                TaskDialogButton okButton = new TaskDialogButton("Log Out");
                TaskDialogButton cancelButton = new TaskDialogButton("Stay Logged In");
                okButton.IsDefault = true;
                logOffPromptDialog.Options.Add(okButton);
                logOffPromptDialog.Options.Add(cancelButton);
                logOffPromptDialog.Preference = "Always prompt before logging out.";
                logOffPromptDialog.PreferenceTip = "You can change this setting later in the Download Option page.";
                // The box starts ticked, so confirming without touching it keeps the prompt for
                // next time.
                logOffPromptDialog.IsPreferenceChecked = true;

                logOffPromptDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                // Closing the dialog without a positive result counts the same as choosing to stay
                // logged in.
                if ((logOffPromptDialog.ShowDialog() != true) || (logOffPromptDialog.SelectedOption == cancelButton))
                {
                    e.Cancel = true;
                }
                else
                {
                    // The preference is saved only on a confirmed log-off. Unticking the box and
                    // then staying logged in leaves the prompt on.
                    App.State.ProfileOptions.PromptBeforeLogOff = logOffPromptDialog.IsPreferenceChecked;
                }
                // Cleared after the modal dialog returns, so the next log-off request can prompt
                // again.
                logOffPromptDialog = null;
            }
        }

        private static void UIEvents_ShowNotice(object sender, UIEvents.ShowNoticeEventArgs e)
        {
            // Only the driver notice shows this dialog; any other notice does its own action.
            DriverNotice notice = e.Notice as DriverNotice;
            if (notice == null)
            {
                e.Notice.Notice();
                return;
            }
            // Marked seen before the dialog opens, so the notice counts as seen however the dialog
            // is closed.
            notice.Seen = true;

            TaskDialog taskDialog = new TaskDialog();
            // The system information icon is turned into a 32 by 32 WPF image from its native icon
            // handle.
            System.Windows.Media.ImageSource main =
                Imaging.CreateBitmapSourceFromHIcon(
                    System.Drawing.SystemIcons.Information.Handle,
                    new Int32Rect(0, 0, 32, 32),
                    System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            taskDialog.MainImage = main;
            taskDialog.Title = notice.Title;
            taskDialog.Summary = notice.Description;
            taskDialog.Description = notice.Details;
            TaskDialogButton closeButton = new TaskDialogButton("Close");
            closeButton.IsDefault = true;
            taskDialog.Options.Add(closeButton);
            TaskDialogCommandLink findDriversLink = new TaskDialogCommandLink("Find the newest driver", "Open my browser to the NVIDIA driver support website.", null);
            taskDialog.Options.Add(findDriversLink);
            TaskDialogCommandLink updateLaterLink = new TaskDialogCommandLink("I'll update later", "I don't want to do this now.", null);
            taskDialog.Options.Add(updateLaterLink);
            taskDialog.Preference = "Don't show this alert again";

            // The dialog is owned by and centred on whichever window is the main window at this
            // moment.
            taskDialog.Owner = Application.Current.MainWindow;
            taskDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // The choice is acted on only when the dialog returns true. A ticked preference
            // dismisses the notice, and the first link also opens the notice's download address.
            if (taskDialog.ShowDialog() == true)
            {
                if (taskDialog.IsPreferenceChecked) notice.Dismiss();

                if (taskDialog.SelectedOption == findDriversLink)
                {
                    ApplicationState.GotoURL(notice.DownloadURL);
                }
            }
        }
        /// <summary>
        /// The log-off has brought back the login window, which shows the new account; a command
        /// line that also carries the password signs in with it at once.
        /// </summary>
        private static void UIEvents_SwitchLogin(object sender, UIEvents.SwitchLoginEventArgs e)
        {
            // Both the login and the password must be non-empty; otherwise nothing happens here
            // and the user signs in by hand.
            CommandLine commandLine = App.State.CommandLine;
            if (commandLine != null && !String.IsNullOrEmpty(commandLine.Login) && !String.IsNullOrEmpty(commandLine.Password))
                App.State.LogOn(commandLine.Login, commandLine.Password);
        }
        private static void UIEvents_PatchNoticeAction(object sender, UIEvents.PatchNoticeActionEventArgs e)
        {
            ServicePatchWindow.Show(e.Service);
        }
        private static void UIEvents_ShowPlayerInfo(object sender, UIEvents.ShowPlayerInfoEventArgs e)
        {
            HomeWindow.ShowProfile(e.ProfileId);
        }
        private static void UIEvents_ShowRequestComrade(object sender, UIEvents.ShowRequestComradeEventArgs e)
        {
            RequestComradeWindow window = new RequestComradeWindow(e.ID);
            window.ShowDialog();
        }
        private static void UIEvents_ShowServiceNotInstalled(object sender, UIEvents.ShowServiceNotInstalledEventArgs e)
        {
            ServiceNotInstalledWindow.Show(e.Service);
        }
        private static void UIEvents_ShowUI(object sender, UIEvents.ShowUIEventArgs e)
        {
            // The EULA and the two warning dialogs are queued on the dispatcher with BeginInvoke,
            // so their modal ShowDialog runs after this event returns rather than inside it. The
            // other screens open directly, and unlisted screens are ignored.
            switch (e.UIScreen)
            {
                case UIEvents.UIScreen.WhatsNew:
                    WhatsNewWindow.Show();
                    break;
                case UIEvents.UIScreen.Search:
                    // The single shared instance is shown first and then switched to the requested
                    // tab.
                    FindComradeWindow.Instance.Show();
                    FindComradeWindow.Instance.ActiveTab = FindComradeActiveTab.Search;
                    break;
                case UIEvents.UIScreen.BuddySync:
                    FindComradeWindow.Instance.Show();
                    FindComradeWindow.Instance.ActiveTab = FindComradeActiveTab.BuddySync;
                    break;
                case UIEvents.UIScreen.Toaster:
                    TaskTrayToolTip.Display();
                    break;
                case UIEvents.UIScreen.ShowGameEULA:
                // Both EULA screens open the same window, with the event's data context.
                case UIEvents.UIScreen.EULAWindow:
                    Application.Current.Dispatcher.BeginInvoke(new ShowWindowEventHandler(ShowEULAWindow), new object[] { e.DataContext });
                    break;
                case UIEvents.UIScreen.Home:
                    HomeWindow.ShowWindow();
                    break;
                case UIEvents.UIScreen.FindGames:
                    HomeWindow.ShowFindGames();
                    break;
                case UIEvents.UIScreen.RecordDeleteFailed:
                    Application.Current.Dispatcher.BeginInvoke(new ShowWindowEventHandler(ShowRecordDeleteFailedWindow), new object[] { e.DataContext });
                    break;
                case UIEvents.UIScreen.CannotRunGameWhilePatching:
                    Application.Current.Dispatcher.BeginInvoke(new ShowWindowEventHandler(ShowCannotRunGameWhilePatchingWindow), new object[] { e.DataContext });
                    break;
            }
        }

        /// <summary>
        /// Signature the dispatcher uses to pass the event's data context to the deferred dialog
        /// methods.
        /// </summary>
        private delegate void ShowWindowEventHandler(object dataContext);
        
        private static void ShowEULAWindow(Object dataContext)
        {
            Window eulaWindow = new EULAWindow();
            eulaWindow.DataContext = dataContext;
            // If more than one home window is open, the last one found becomes the owner; with
            // none, the EULA has no owner.
            foreach (Window w in Application.Current.Windows)
            {
                if(w is HomeWindow) eulaWindow.Owner = w;
            }
            eulaWindow.ShowDialog();
        }

        private static void ShowRecordDeleteFailedWindow(Object dataContext)
        {
            TaskDialog taskDialog = new TaskDialog();
            ImageSource main =
                Imaging.CreateBitmapSourceFromHIcon(
                    System.Drawing.SystemIcons.Exclamation.Handle,
                    new Int32Rect(0, 0, 32, 32),
                    System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            taskDialog.MainImage = main;
            taskDialog.Title = "Unable To Delete File";
            // Without a Record the summary stays unset, and only the generic description is shown.
            Record record = dataContext as Record;
            if(record != null) taskDialog.Summary = record.Title;
            taskDialog.Description = "A file is in use.  Please close any files associated with this download.";
            TaskDialogButton button = new TaskDialogButton("Ok");
            button.IsDefault = true;
            taskDialog.Options.Add(button);

            taskDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            taskDialog.ShowDialog();
        }

        private static void ShowCannotRunGameWhilePatchingWindow(Object dataContext)
        {
            TaskDialog taskDialog = new TaskDialog();
            ImageSource main =
                Imaging.CreateBitmapSourceFromHIcon(
                    System.Drawing.SystemIcons.Exclamation.Handle,
                    new Int32Rect(0, 0, 32, 32),
                    System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            taskDialog.MainImage = main;
            taskDialog.Title = "Game Patch in Progress";
            Service service = dataContext as Service;
            // Falls back to generic wording, so the text reads "The game files are currently being
            // updated."
            string servicename = service != null ? service.CommonName : "The game";
            taskDialog.Summary = "Please wait until the game patch has completed.";
            taskDialog.Description = string.Format("{0} files are currently being updated.", servicename);
            
            TaskDialogButton button = new TaskDialogButton("Ok");
            button.IsDefault = true;
            taskDialog.Options.Add(button);

            taskDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            taskDialog.ShowDialog();
        }

        /// <summary>
        /// Matches by reference to the message object, which keeps at most one authorization window
        /// per message.
        /// </summary>
        private static BuddyAuthorizationWindow FindBuddyAuthWindow(BelbeTia.Presence.Message m)
        {
            BuddyAuthorizationWindow window;
            foreach (Window w in Application.Current.Windows)
            {
                window = w as BuddyAuthorizationWindow;
                if (window != null && window.Message == m)
                {
                    return window;
                }
            }
            return null;
        }

        private static void UIEvents_ShowBuddyAuthorization(object sender, UIEvents.ShowBuddyAuthorizationEventArgs e)
        {
            // An existing window for the same message is reused rather than duplicated; it is
            // brought forward only when the event asks for activation.
            BuddyAuthorizationWindow window = FindBuddyAuthWindow(e.Message);
            if (window == null)
            {
                // The new window is owned by the main window, so a main window that is not loaded
                // is first shown through the same handler used for ShowMainWindow.
                if (!Application.Current.MainWindow.IsLoaded) UIEvents_ShowMainWindow(sender, new UIEvents.ShowMainWindowEventArgs(false));
                window = new BuddyAuthorizationWindow(e.Message);
                window.Owner = Application.Current.MainWindow;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                window.ShowBehindGameOrMakeTopWindow();
            }
            if (e.Activate) window.RestoreAndActivate();
        }
        private static void UIEvents_ShowUpdateCheck(object sender, UIEvents.ShowUpdateCheckEventArgs e)
        {
            ((App)Application.Current).ShowUpdateWindow(e.Force);
        }
        /// <summary>
        /// Chat windows close before the main window. Closing the main window runs
        /// MainWindow_Closing, which can veto it; if it closes, MainWindow_Closed shuts the
        /// application down.
        /// </summary>
        private static void UIEvents_ExitApplication(object sender, EventArgs e)
        {
            if (chatWindowManager != null) chatWindowManager.CloseAllWindows();
            if (Application.Current.MainWindow != null) Application.Current.MainWindow.Close();
        }
        
        /// <summary>
        /// Compares the main window's native handle with the handle of the current foreground
        /// window.
        /// </summary>
        private static bool IsForeground()
        {
            var helper = new WindowInteropHelper(Application.Current.MainWindow);
            IntPtr foregroundWindow = Win32Helper.GetForegroundWindow();
            if (helper.Handle == foregroundWindow) return true;
            return false;
        }

        private static void UIEvents_ShowMainWindow(object sender, UIEvents.ShowMainWindowEventArgs e)
        {
            Window window = Application.Current.MainWindow;
            if (window == null) return;

            // Captured before restoring, because the window state is set to Normal just below.
            bool wasNotMinimized = !(window.WindowState == WindowState.Minimized);

            window.Show();
            window.WindowState = WindowState.Normal;
            window.ShowInTaskbar = true;
            window.Activate();

            IsForeground();

            // The next notice is shown only when the event asks for it and the window was not
            // minimized before this call.
            if (e.Notice && wasNotMinimized) App.State.Notices.NoticeNext();
        }
        private static void UIEvents_ShowBuddyChat(object sender, UIEvents.ShowBuddyChatEventArgs e)
        {
            // Passes the session and the event's activate flag to the shared chat manager.
            chatWindowManager.ShowWindow(e.ChatSession, e.Activate);
        }
        private static void UIEvents_SoundNewMessage(object sender, UIEvents.SoundNewMessageEventArgs e)
        {
            chatWindowManager.SoundNewMessage(e.ChatSession, e.WhenWindowFocused);
        }
        private static void UIEvents_Downloads(object sender, EventArgs e)
        {
            HomeWindow.ShowDownloads();
        }
        private static void UIEvents_Files(object sender, EventArgs e)
        {
            HomeWindow.ShowFiles();
        }
        private static void UIEvents_Games(object sender, UIEvents.ShowGamesEventArgs e)
        {
            HomeWindow.ShowGames(e.Name);
        }
        /// <summary>
        /// Only a pending record in one of the two retrying states is retried, and only after the
        /// pre-download check passes; every other state change is ignored here.
        /// </summary>
        private static void UIEvents_DownloadStateChanged(object sender, UIEvents.DownloadStateEventArgs e)
        {
            if (e == null || e.Record == null) return;
            if (e.Record.State == BelbeTia.Downloader.Record.DownloadState.dsPending)
            {
                if (e.Record.DetailedState == BelbeTia.Downloader.Record.DetailedStateEnum.Retrying || e.Record.DetailedState == BelbeTia.Downloader.Record.DetailedStateEnum.PreDownloadRetrying)
                {
                    if (DownloadUtils.PreDownloadCheck(e.Record))
                    {
                        e.Record.Retry();
                    }
                }
            }
        }
        private static void UIEvents_InstallFailed(object sender, UIEvents.InstallFailedEventArgs e)
        {
            TaskDialog taskDialog = new TaskDialog();
            ImageSource main =
                Imaging.CreateBitmapSourceFromHIcon(
                    System.Drawing.SystemIcons.Information.Handle,
                    new Int32Rect(0, 0, 32, 32),
                    System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            taskDialog.MainImage = main;
            taskDialog.Title = "Install Results";
            taskDialog.Summary = "Install did not complete";
            taskDialog.Description = e.Title + " was not detected as installed.  You can try clicking on the Install button again to see if Comrade detects the game.";
            TaskDialogButton button = new TaskDialogButton("Ok");
            button.IsDefault = true;
            taskDialog.Options.Add(button);

            taskDialog.Owner = Application.Current.MainWindow;
            taskDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            taskDialog.ShowDialog();
        }
        
        #region Window Manipulation and Painting

        /// <summary>
        /// Enumerates top-level windows, with the owner handle passed through as the callback's
        /// parameter.
        /// </summary>
        private static void closeOwnedWindows(IntPtr owner)
        {
            Win32Helper.EnumWindows(closeOwnedWindowsCallback, owner);
        }

        /// <summary>
        /// Each window owned by lParam has its own owned windows closed first and is then closed
        /// itself, so the deepest windows close before their owners. Returning true keeps the
        /// enumeration going.
        /// </summary>
        private static bool closeOwnedWindowsCallback(IntPtr hwnd, IntPtr lParam)
        {
            IntPtr windowOwner = Win32Helper.GetWindow(hwnd, 4);  // GW_OWNER
            if (windowOwner == lParam)
            {
                closeOwnedWindows(hwnd);
                Win32Helper.SendMessage(hwnd, 0x0010/*WM_CLOSE*/, IntPtr.Zero, IntPtr.Zero);
            }
            return true;
        }

        /// <summary>
        /// Closes the native owned windows of every WPF window, and every WPF window except the
        /// main one; updateMainWindow closes the main window after the swap.
        /// </summary>
        private static void closeAll()
        {
            foreach (Window window in Application.Current.Windows)
            {
                WindowInteropHelper helper = new WindowInteropHelper(window);
                // A window whose native handle does not exist yet has nothing to enumerate, so it
                // is skipped.
                if (helper.Handle != IntPtr.Zero) closeOwnedWindows(helper.Handle);
                if (window != Application.Current.MainWindow) window.Close();
            }
        }
        /// <summary>
        /// Runs on every ready-state change. The Ready state wants a MainWindow and any other state
        /// wants a LoginWindow; if the current main window already has that type, nothing happens,
        /// not even the toaster step.
        /// </summary>
        private static void updateMainWindow()
        {
            Window newWindow = null;
            if (App.State.ShuttingDown) return;
            Window oldWindow = Application.Current.MainWindow;
            // Keeps the old window's state, so a minimized application stays minimized after the
            // swap; with no main window the new one starts Normal.
            var state = Application.Current.MainWindow == null ? WindowState.Normal : Application.Current.MainWindow.WindowState;
            if (App.State.ReadyState == ReadyState.Ready)
            {
                if (Application.Current.MainWindow is MainWindow)
                    return;

                newWindow = new MainWindow();

            }
            else
            {
                if (Application.Current.MainWindow is LoginWindow)
                    return;

                // Returning to login first closes every other window and its native owned windows.
                closeAll();
                newWindow = new LoginWindow();
            }

            // The toaster is created only once, on the first switch to the Login state, and lives
            // until the main window closes.
            if (App.State.ReadyState == ReadyState.Login)
            {
                if (popupManager == null)
                {
                    popupManager = new Toaster();
                    popupManager.wireEvents(true);
                }
            }

            if (newWindow == null) return;
            
            // The splash stays up until the first window swap actually happens.
            CloseSplash();

            // The handlers move from the old window to the new one before the old one is closed
            // below, so closing it neither asks for confirmation nor shuts the application down.
            Application.Current.MainWindow.Closed -= new EventHandler(MainWindow_Closed);
            Application.Current.MainWindow.Closing -= new System.ComponentModel.CancelEventHandler(MainWindow_Closing);
            Application.Current.MainWindow = newWindow;
            Application.Current.MainWindow.Closed += new EventHandler(MainWindow_Closed);
            Application.Current.MainWindow.Closing += new System.ComponentModel.CancelEventHandler(MainWindow_Closing);

            newWindow.WindowState = state;
            // A minimized window is not shown, so its handle is made below without showing it.
            if(newWindow.WindowState != WindowState.Minimized) newWindow.Show();

            WindowInteropHelper helper = new WindowInteropHelper(newWindow);
            // The native handle is stored in the application state, and a skinned window is also
            // registered with the single-instance helper.
            App.State.Handle = helper.EnsureHandle();
            if (newWindow is SkinnedWindow) App.SingleInstance.SetFirstInstance(((SkinnedWindow)newWindow).Handle);

            // Closed last, once MainWindow and its handlers already point at the new window.
            if (oldWindow != null)
            {
                oldWindow.Close();
            }
        }

        static void state_ReadyStateChanged(object sender, EventArgs e)
        {
            updateMainWindow();
        }

        private static void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // CanLogOff is asked only after CanExitApplication allows the exit; either refusal
            // cancels the close.
            if (!App.State.CanExitApplication())
            {
                e.Cancel = true;
            }
            else if (!App.State.CanLogOff(true))
            {
                e.Cancel = true;
            }
        }
        /// <summary>
        /// Unhooks and drops the toaster, then ends the application.
        /// </summary>
        private static void MainWindow_Closed(object sender, EventArgs e)
        {
            if (popupManager != null)
            {
                popupManager.wireEvents(false);
                popupManager = null;
            }
            Application.Current.Shutdown();
        }
        #endregion
    }
}
