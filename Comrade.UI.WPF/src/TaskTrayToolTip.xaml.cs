/*
 * Shows one tooltip popup with the connection status text while the cursor stays over the notify
 * icon's rectangle. Display creates an instance only if none exists. The constructor copies the
 * icon rectangle into hotArea, fills in the status text and starts a one-shot 250 ms timer that
 * each tick restarts. On each tick, if the cursor has left the rectangle, the tick closes the
 * popup, detaches the handler and clears the singleton. Otherwise it places the popup above the
 * icon, opens it once, and closes it after the timeout. Setting IsOpen to true builds the hosting
 * Popup on first use.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using BelbeTia.Core.Win32;
using System.Timers;
using BelbeTia.Presence;

namespace Comrade.UI.WPF {
    public partial class TaskTrayToolTip : UserControl {
        /// <summary>
        /// While this is non-null, Display does nothing, so after the timeout the tooltip stays
        /// hidden until the cursor leaves the icon and a tick clears this.
        /// </summary>
        static TaskTrayToolTip _instance = null;
        /// <summary>
        /// Seconds after construction at which a tick closes the popup.
        /// </summary>
        const Int32 ToolTipTimeout = 5;

        public static void Display() {
            if (_instance == null) {
                _instance = new TaskTrayToolTip();
            }
        }

        /// <summary>
        /// These properties are borrowed from Popup so that the Popup built by CreateRootPopup
        /// takes its placement, offsets and open state from this control.
        /// </summary>
        public static readonly DependencyProperty PlacementProperty =
        Popup.PlacementProperty.AddOwner(typeof(TaskTrayToolTip));
        public static readonly DependencyProperty PlacementTargetProperty =
            Popup.PlacementTargetProperty.AddOwner(typeof(TaskTrayToolTip));
        public static readonly DependencyProperty PlacementRectangleProperty =
            Popup.PlacementRectangleProperty.AddOwner(typeof(TaskTrayToolTip));

        public static readonly DependencyProperty HorizontalOffsetProperty =
            Popup.HorizontalOffsetProperty.AddOwner(typeof(TaskTrayToolTip));

        public static readonly DependencyProperty VerticalOffsetProperty =
            Popup.VerticalOffsetProperty.AddOwner(typeof(TaskTrayToolTip));

        public static readonly DependencyProperty IsOpenProperty =
            Popup.IsOpenProperty.AddOwner(typeof(TaskTrayToolTip),
                new FrameworkPropertyMetadata(false,
                    // Make this a two-way binding by default
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    // When this changes to true, create the actual popup.
                    // We support lazy instantiation of the window.
                    OnIsOpenChanged));

        public PlacementMode Placement {
            get { return (PlacementMode)GetValue(PlacementProperty); }
            set { SetValue(PlacementProperty, value); }
        }
        public UIElement PlacementTarget {
            get { return (UIElement)GetValue(PlacementTargetProperty); }
            set { SetValue(PlacementTargetProperty, value); }
        }
        public Rect PlacementRectangle {
            get { return (Rect)GetValue(PlacementRectangleProperty); }
            set { SetValue(PlacementRectangleProperty, value); }
        }

        public System.Double HorizontalOffset {
            get { return (System.Double)this.GetValue(HorizontalOffsetProperty); }
            set { this.SetValue(HorizontalOffsetProperty, value); }
        }
        public System.Double VerticalOffset {
            get { return (System.Double)this.GetValue(VerticalOffsetProperty); }
            set { this.SetValue(VerticalOffsetProperty, value); }
        }
        public System.Boolean IsOpen {
            get { return (bool)this.GetValue(IsOpenProperty); }
            set { this.SetValue(IsOpenProperty, value); }
        }


        /// <summary>
        /// Acts only on a change to true, and only while no popup exists, so each instance builds
        /// one Popup at most.
        /// </summary>
        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            TaskTrayToolTip toolTip = (TaskTrayToolTip)d;

            if ((bool)e.NewValue) {
                if (toolTip._parentPopup == null) {
                    toolTip.HookupParentPopup();
                }
            }
        }

        private void HookupParentPopup() {
            // Lazily create the Popup control and set it
            // up so that it will trigger the ParentPage logic.
            _parentPopup = new Popup();
            _parentPopup.AllowsTransparency = true;

            // 'this' UserControl is assigned to the Popup's PopupRoot property.
            Popup.CreateRootPopup(_parentPopup, this);
        }
        /// <summary>
        /// One-shot timer; with AutoReset off and the restart at the end of each tick, ticks never
        /// overlap.
        /// </summary>
        private Timer timer;
        private Point startMousePosition;
        /// <summary>
        /// Static, so every instance shares it and each constructor overwrites it with the current
        /// icon rectangle.
        /// </summary>
        private static Rect hotArea;
        private DateTime closeTime;
        private Popup _parentPopup;
        /// <summary>
        /// Makes a tick open the popup only once, so later ticks don't reopen it after the timeout
        /// closes it.
        /// </summary>
        private Boolean wasOpen = false;
        protected TaskTrayToolTip() {
            startMousePosition = GetMousePos();
            hotArea.X = NotifyControl.IconRect.left;
            hotArea.Y = NotifyControl.IconRect.top;
            hotArea.Width = NotifyControl.IconRect.Width;
            hotArea.Height = NotifyControl.IconRect.Height;
            InitializeComponent();
            SetStatus();
            // For example, created at 12:00:00, the popup closes on the first tick after 12:00:05,
            // roughly the twentieth tick.
            closeTime = DateTime.Now.AddSeconds(ToolTipTimeout);
            timer = new Timer(250);
            timer.AutoReset = false;
            // Raises Elapsed through this synchronizing object, because the handler sets
            // dependency properties.
            timer.SynchronizingObject = ApplicationState.Instance.SynchronizingObject;
            timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
            timer.Start();
        }

        private static Point GetMousePos() {
            POINT2 pos;
            // Zeroed so the struct is definitely assigned before passing by ref; if the call
            // leaves it unchanged, the result is (0,0).
            pos.x = pos.y = 0;
            Win32Helper.GetCursorPos(ref pos);
            return new Point(pos.x, pos.y);
        }

        void timer_Elapsed(object sender, ElapsedEventArgs e) {
            timer.Stop();
            Point mousePos = GetMousePos();
            // A tick ends this instance once the cursor is outside the icon rectangle.
            if (!hotArea.Contains(mousePos)) {
                IsOpen = false;
                // With the handler gone and no restart, this instance's timer stays stopped.
                timer.Elapsed -= new ElapsedEventHandler(timer_Elapsed);
                _instance = null;
                return;
            }
            // Set on every tick, so the popup stays anchored above the current hotArea.
            PlacementRectangle = hotArea;
            Placement = PlacementMode.Top;
            if (!wasOpen) {
                IsOpen = true;
                wasOpen = true;
            }

            // The popup closes here, but the timer still restarts, so polling goes on until the
            // cursor leaves.
            if (closeTime < DateTime.Now) {
                IsOpen = false;
            }

            timer.Start();
        }

        private void SetStatus() {
            String statusText = String.Empty;
            // Any state not listed here leaves the text empty.
            switch (ApplicationState.Instance.Connection.State) {
                case ConnectionState.Connected:
                    Int32 buddiesOnline = ApplicationState.Instance.Connection.BuddiesOnline();
                    Int32 buddiesPlaying = ApplicationState.Instance.Connection.BuddiesWithStatus(BelbeTia.GOA.GPStatus.Playing);
                    // For example, with 3 buddies online and 1 playing, the text reads "
                    // <AppName>: Connected (3 comrades online, 1 comrades playing) ".
                    statusText = String.Format(" {0}: Connected ({1} comrades online, {2} comrades playing) ", ApplicationState.AppName, buddiesOnline, buddiesPlaying);
                    break;
                case ConnectionState.Disconnected:
                    // A socket error shows as "Connection Lost"; any other reason shows as "Not
                    // Connected".
                    if (ApplicationState.Instance.Connection.DisconnectReason == DisconnectReason.SocketError) {
                        statusText =
                            String.Format(" {0}: Connection Lost ", ApplicationState.AppName);
                    }
                    else {
                        statusText =
                            String.Format(" {0}: Not Connected ", ApplicationState.AppName);
                    }
                    break;
                case ConnectionState.Connecting:
                    statusText =
                        String.Format(" {0}: Connecting ", ApplicationState.AppName);
                    break;
                case ConnectionState.Disconnecting:
                    statusText =
                        String.Format(" {0}: Disconnecting ", ApplicationState.AppName);
                    break;
            }

            // The text is set once in the constructor, so it does not update while the tooltip is
            // shown.
            TextBlockStatus.Text = statusText;
        }
    }
}
