/*
 * Hosts one chat session in a skinned window. The constructor links the embedded chat control to
 * the session and restores placement from per-buddy or global profile options, where -1 marks an
 * unset value. It also binds the window's online mode to the first participant and subscribes to
 * new messages, and OnClosed undoes the control link and the subscription. Move and resize
 * handlers write placement back to the same options, and incoming messages flash the window.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BelbeTia.Controls.WPF;
using BelbeTia.Presence;
using Comrade.UI.WPF.Util;

namespace Comrade.UI.WPF
{
    public partial class ChatWindow : SkinnedWindow
    {
        /// <summary>
        /// Set only through a resource reference in OnOnlineModeChanged, so the image follows
        /// whatever resource currently sits behind the key.
        /// </summary>
        private static DependencyProperty OnlineModeImageProperty =
          DependencyProperty.Register("OnlineModeImage", typeof(ImageSource), typeof(ChatWindow));
        private static DependencyProperty OnlineModeProperty =
          DependencyProperty.Register("OnlineMode", typeof(BelbeTia.Presence.OnlineMode), typeof(ChatWindow),
              new PropertyMetadata(default(BelbeTia.Presence.OnlineMode), OnOnlineModeChanged));

        private Binding _onlineModeBinding;
        private ProfileOptions _profileOptions;
        private IChatSession _chatSession;

        #region Accessors

        public ImageSource OnlineModeImage
        {
            get { return (ImageSource)GetValue(OnlineModeImageProperty); }
            set { SetValue(OnlineModeImageProperty, value); }
        }
        public BelbeTia.Presence.OnlineMode OnlineMode
        {
            get { return (BelbeTia.Presence.OnlineMode)GetValue(OnlineModeProperty); }
            set { SetValue(OnlineModeProperty, value); }
        }
        /// <summary>
        /// Converts the new mode into a resource key and attaches OnlineModeImage to that key as a
        /// dynamic resource, so replacing the resource later also updates the image.
        /// </summary>
        private static void OnOnlineModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ChatWindow window = (ChatWindow)d;

            // Update online mode image
            OnlineModeToResourceKeyConverter cvt = new OnlineModeToResourceKeyConverter();
            object key = cvt.Convert(
                ((BelbeTia.Presence.OnlineMode)e.NewValue),
                window.GetType(), null, null);
            window.SetResourceReference(OnlineModeImageProperty, key);
        }
        public IChatSession ChatSession { get { return _chatSession; } }
        #endregion

        #region Ctor
        /// <summary>
        /// Throws on a null session before anything else, and in design mode leaves the profile
        /// options and session unset. InitializeComponent must run before chatControl is touched,
        /// because the XAML creates that named control. loadSettings then sets placement before the
        /// window is shown.
        /// </summary>
        public ChatWindow(IChatSession session)
        {
            if (session == null) throw new ArgumentNullException("session");
            if (!(bool)GetValue(DesignerProperties.IsInDesignModeProperty))
            {
                _profileOptions = ApplicationState.Instance.ProfileOptions;
                _chatSession = session;
            }
            InitializeComponent();
            chatControl.ChatSession = _chatSession;
            loadSettings();

            // Create online mode binding
            _onlineModeBinding = new Binding("ChatSession.Participants[0].OnlineMode");
            _onlineModeBinding.Source = this;
            this.SetBinding(ChatWindow.OnlineModeProperty, _onlineModeBinding);

            this.SizeChanged += new SizeChangedEventHandler(ChatWindow_SizeChanged);
            this.LocationChanged += new EventHandler(ChatWindow_LocationChanged);
            HookEvents(true);
        }

        /// <summary>
        /// Records the position for this buddy only in the Normal state, so a minimized or
        /// maximized window's coordinates do not replace the restored placement.
        /// </summary>
        void ChatWindow_LocationChanged(object sender, EventArgs e)
        {
            if (WindowState == WindowState.Normal)
            {
                _profileOptions.BuddyOptions[_chatSession.PrimaryID].ChatLocationX =
                    (int)Left;
                _profileOptions.BuddyOptions[_chatSession.PrimaryID].ChatLocationY =
                    (int)Top;
            }
        }

        /// <summary>
        /// Also limited to the Normal state. It writes the size twice: once for this buddy, and
        /// once as the global default that loadSettings uses for buddies with no size of their own.
        /// </summary>
        void ChatWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (WindowState == WindowState.Normal)
            {
                _profileOptions.BuddyOptions[_chatSession.PrimaryID].ChatSizeW =
                    (int)ActualWidth;
                _profileOptions.BuddyOptions[_chatSession.PrimaryID].ChatSizeH =
                    (int)ActualHeight;
                _profileOptions.ChatSizeW = (int)ActualWidth;
                _profileOptions.ChatSizeH = (int)ActualHeight;
            }
        }

        #region Events

        /// <summary>
        /// Moves the window onto a visible area and flashes it if it opens without focus.
        /// </summary>
        protected void OnLoaded(object sender, RoutedEventArgs e)
        {
            SkinnedWindow.EnsureVisible(this);
            if (!this.IsActive)
                WpfHelper.FlashWindow(this);

            // Make sure that we close on escape
            base.EscapeToClose = true;
        }

        /// <summary>
        /// Clearing the control's session and unsubscribing stops the session's Messages event from
        /// keeping the closed window reachable and calling its handler.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            chatControl.ChatSession = null;

            HookEvents(false);
            base.OnClosed(e);
        }

        /// <summary>
        /// Removal works with a new delegate because delegates compare equal by target and method;
        /// calling with true twice would attach the handler twice.
        /// </summary>
        private void HookEvents(bool enable)
        {
            if (enable)
            {
                _chatSession.Messages.CollectionChanged +=
                    new NotifyCollectionChangedEventHandler(Messages_CollectionChanged);
            }
            else
            {
                _chatSession.Messages.CollectionChanged -=
                    new NotifyCollectionChangedEventHandler(Messages_CollectionChanged);
            }
        }

        #endregion

        #endregion

        #region Utility Functions
        /// <summary>
        /// Position is restored only when both X and Y are set; otherwise the window is centered.
        /// Width and height fall back separately to the global sizes: a buddy width of -1 with a
        /// global width of 480 gives Width 480, and both at -1 keep the XAML width.
        /// </summary>
        private void loadSettings()
        {

            if (_profileOptions.BuddyOptions[_chatSession.PrimaryID].ChatLocationX != -1
                && _profileOptions.BuddyOptions[_chatSession.PrimaryID].ChatLocationY != -1)
            {
                this.WindowStartupLocation = WindowStartupLocation.Manual;
                this.Left = _profileOptions.BuddyOptions[_chatSession.PrimaryID].ChatLocationX;
                this.Top = _profileOptions.BuddyOptions[_chatSession.PrimaryID].ChatLocationY;
            }
            else
            {
                this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            if (_profileOptions.BuddyOptions[_chatSession.PrimaryID].ChatSizeW != -1)
            {
                this.Width = _profileOptions.BuddyOptions[_chatSession.PrimaryID].ChatSizeW;
            }
            else
            {
                if (_profileOptions.ChatSizeW != -1)
                    this.Width = _profileOptions.ChatSizeW;
            }

            if (_profileOptions.BuddyOptions[_chatSession.PrimaryID].ChatSizeH != -1)
            {
                this.Height = _profileOptions.BuddyOptions[_chatSession.PrimaryID].ChatSizeH;
            }
            else
            {
                if (_profileOptions.ChatSizeH != -1)
                    this.Height = _profileOptions.ChatSizeH;
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Removals and resets carry no new items, so they return early. The window flashes at most
        /// once per change, for the first added Message not sent by the session owner.
        /// </summary>
        void Messages_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems == null)
                return;

            foreach (object item in e.NewItems)
            {
                Message message = item as Message;
                if (message != null && message.From != _chatSession.OwnerID)
                {
                    WpfHelper.FlashWindow(this);
                    break;
                }
            }
        }
        #endregion

        #region Menu Command Handlers
        /// <summary>
        /// Flips ChatShowTimes in the shared profile options, not in a setting local to this
        /// window.
        /// </summary>
        private void ShowTimesClicked(object sender, RoutedEventArgs e)
        {
            _profileOptions.ChatShowTimes = !_profileOptions.ChatShowTimes;
        }
        #endregion

        #region Menu Commands
        public ProfileOptions ProfileOptions
        {
            get
            {
                return _profileOptions;
            }
        }

        /// <summary>
        /// Cancel is the default button. History is purged only when the dialog returns true and
        /// the chosen option is the Delete button itself. An empty session title is replaced by a
        /// generic phrase in the text.
        /// </summary>
        private void DeleteHistoryClicked(object sender, RoutedEventArgs e)
        {
            if (ChatSession == null) return;

            TaskDialog dlg = new TaskDialog();
            dlg.Owner = this;

            // Keep a reference to the image, so that it doesn't get deallocated
            ImageSource warningIcon = Imaging.CreateBitmapSourceFromHIcon(
                   SystemIcons.Warning.Handle,
                   new Int32Rect(0, 0, 32, 32),
                   BitmapSizeOptions.FromEmptyOptions());

            dlg.MainImage = warningIcon;
            dlg.Title = "Delete Chat History";
            string friendName = String.IsNullOrEmpty(ChatSession.Title) ?
                "this chat session" : ChatSession.Title;
            dlg.Summary = "Are you sure you want to delete all messages from " + friendName + "?";
            dlg.Description =
                "All messages sent to and received from " + friendName + " will be deleted.";

            TaskDialogButton deleteOption = new TaskDialogButton("Delete");
            TaskDialogButton cancelOption = new TaskDialogButton("Cancel");
            cancelOption.IsDefault = true;

            dlg.Options.Add(deleteOption);
            dlg.Options.Add(cancelOption);

            bool? ret = dlg.ShowDialog();
            if (ret == true)
            {
                if (dlg.SelectedOption == deleteOption)
                    ChatSession.PurgeHistory();
            }

        }
        #endregion
    }
}
