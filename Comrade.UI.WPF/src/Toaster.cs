using System;
using Properties = Comrade.Properties;
using Comrade.Reactions;
using BelbeTia.Core.Win32;
using BelbeTia.Core.Reactions;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using gui = Comrade.UI.WPF;
using ce = Comrade.UI.WPF.Controls;

namespace Comrade.UI.WPF
{
    /// <summary>
    /// Shows notices in a single ToastWindow that is created on the first notice and dropped when
    /// it closes.
    /// </summary>
    public class Toaster
    {
        private void UpdatePosition()
        {
            // CalculateNoticePos works in screen pixels, the window in device-independent units.
            System.Windows.DpiScale dpi = System.Windows.Media.VisualTreeHelper.GetDpi(toastWindow);
            System.Drawing.Point noticeLocation = CalculateNoticePos(
                new System.Drawing.Size((int)(toastWindow.ActualWidth * dpi.DpiScaleX), (int)(toastWindow.ActualHeight * dpi.DpiScaleY)));

            toastWindow.Left = noticeLocation.X / dpi.DpiScaleX;
            toastWindow.Top = noticeLocation.Y / dpi.DpiScaleY;
        }

        private void toastWindow_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            UpdatePosition();
        }

        /// <summary>
        /// Unhook and clear the field so the next notice builds a fresh window instead of touching
        /// the closed one.
        /// </summary>
        private void toastWindow_Closed(object sender, EventArgs e)
        {
            toastWindow.SizeChanged -= new System.Windows.SizeChangedEventHandler(toastWindow_SizeChanged);
            toastWindow.Closed -= new EventHandler(toastWindow_Closed);
            toastWindow = null;
        }

        #region Class Implementation

        /// <summary>
        /// Calls must be paired. Removal works with a new delegate because delegates compare equal
        /// by target and method.
        /// </summary>
        public void wireEvents(bool connect)
        {
            if (connect)
            {
                ApplicationState.Instance.ReadyStateChanged +=
                    new EventHandler(Instance_ReadyStateChanged);

                App.State.Notices.CollectionChanged +=
                    new NotifyCollectionChangedEventHandler(Notices_CollectionChanged);       
            }
            else
            {
                ApplicationState.Instance.ReadyStateChanged -=
                    new EventHandler(Instance_ReadyStateChanged);

                App.State.Notices.CollectionChanged -=
                    new NotifyCollectionChangedEventHandler(Notices_CollectionChanged);
            }
        }

        /// <summary>
        /// Only Add actions show anything; removals and resets leave the displayed notices as they
        /// are.
        /// </summary>
        private void Notices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // if we are stuff into the collection, them add them
            // one at a time
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                if (e.NewItems != null)
                {
                    foreach (INotice notice in e.NewItems)
                        AddNoticeMessage(notice);
                }
            }
        }


        // if we just finished connecting then post any notices we have 
        // from previous sessions.
        private void Instance_ReadyStateChanged(object sender, EventArgs e)
        {
            // AddNoticeMessage drops everything until the state is Ready, so notices gathered
            // before then are replayed here.
            if (App.State.ReadyState == ReadyState.Ready)
            {
                AddAllNotices();
            }
        }

        // Get the position in which notice message will be displayed,
        // which is near the system tray (if there is one), or near the
        // lower right-hand corner of the screen.
        private System.Drawing.Point CalculateNoticePos(System.Drawing.Size size)
        {
            Screen screen = Screen.PrimaryScreen;
            ABEdge edge = ABEdge.ABE_BOTTOM;
            APPBARDATA appbarData = new APPBARDATA();
            appbarData.cbSize = Marshal.SizeOf(appbarData);
            // SHAppBarMessage returns 1 on success. On failure the primary screen and a bottom
            // taskbar are assumed.
            if (Win32Helper.SHAppBarMessage((int)ABMsg.ABM_GETTASKBARPOS, ref appbarData) == 1)
            {
                screen = Screen.FromRectangle(new System.Drawing.Rectangle(appbarData.rc.left,
                        appbarData.rc.top, appbarData.rc.right - appbarData.rc.left,
                        appbarData.rc.bottom - appbarData.rc.top));
                edge = (ABEdge)appbarData.uEdge;
            }
            System.Drawing.Rectangle screenRect = screen.WorkingArea;
            System.Drawing.Point pt = new System.Drawing.Point(0, 0);

            switch (edge)
            {
                case ABEdge.ABE_TOP:
                    // A 300-wide window on a working area ending at x=1920 gets x=1620, 25 pixels
                    // below the top.
                    pt = new System.Drawing.Point(screenRect.Right - size.Width, screenRect.Top + 25);
                    break;
                case ABEdge.ABE_LEFT:
                    // Sits 5 pixels to the right of the taskbar's rectangle. This case is reached
                    // only when the query succeeded, so that rectangle is filled.
                    pt = new System.Drawing.Point(appbarData.rc.right + 5, screenRect.Bottom - 25 - size.Height);
                    break;
                case ABEdge.ABE_RIGHT:
                case ABEdge.ABE_BOTTOM:
                    // Default is Toast appears at the bottom right hand coner
                    pt = new System.Drawing.Point(screenRect.Right - size.Width, screenRect.Bottom - 25 - size.Height);
                    break;
            }
            return pt;
        }

        public void AddNoticeMessage(INotice notice)
        {
            // if we are cleaning up then don't bother
            if (App.State.ReadyState != ReadyState.Ready)
                return;

            // if we don't have a main window don't display anything
            if (System.Windows.Application.Current.MainWindow == null)
                return;

            // if they don't want to see toast windows then exit.
            if (App.State.ProfileOptions.ShowStatusWindow == false)
                return;

            // if they want status windows only when the main-window is minimized.
            if (App.State.ProfileOptions.ShowStatusWindowOnlyWhenMinimized)
            {
                if (System.Windows.Application.Current.MainWindow.WindowState != System.Windows.WindowState.Minimized)
                    return;
            }

            if (!ApplicationState.Instance.AllowAlerts)
                return;

            // The window exists only while there are notices to show; closing it nulls this field.
            if (toastWindow == null)
            {
                toastWindow = new ToastWindow();
                toastWindow.SizeChanged +=
                    new System.Windows.SizeChangedEventHandler(toastWindow_SizeChanged);
                toastWindow.Closed +=
                    new EventHandler(toastWindow_Closed);
            }

            // if we already have this notice, then don't add it again.
            if (AlreadyShowingMessage(notice))
                return;

            // At MAX_NOTICES, further notices are dropped, not queued.
            if (toastWindow.Notices.Count < MAX_NOTICES)
            {
                toastWindow.Notices.Add(notice);

                // if this is the first window, then display it
                if (toastWindow.Notices.Count == 1)
                {
                    // Only the first notice positions and shows the window. Later ones grow it,
                    // and SizeChanged moves it back into place.
                    UpdatePosition();
                    toastWindow.ShowToast();
                }
            }
        }

        private delegate void addNotice();
        private void AddAllNotices()
        {
            foreach (INotice notice in App.State.Notices)
                AddNoticeMessage(notice);
        }

        /// <summary>
        /// Only MessageNotice is de-duplicated, by profile ID. A match is replaced by the new
        /// notice at the same index and the window re-animated; every other notice type is never
        /// treated as a duplicate.
        /// </summary>
        private bool AlreadyShowingMessage(INotice notice)
        {
            if (notice is MessageNotice)
            {
                int i;
                foreach (INotice n in toastWindow.Notices)
                {
                    if (n is MessageNotice)
                    {
                        if (((MessageNotice)notice).Profile.ID == ((MessageNotice)n).Profile.ID)
                        {
                            // The loop returns right after changing the list, so the enumerator is
                            // never advanced past the change.
                            i = toastWindow.Notices.IndexOf(n);
                            toastWindow.Notices.Remove(n);
                            toastWindow.Notices.Insert(i, notice);
                            toastWindow.RaiseReanimate();
                            return true;
                        }
                    }
                }
            }

            return false;
        }
        #endregion

        private const int MAX_NOTICES = 10;
        private ToastWindow toastWindow = null;
    }
}
