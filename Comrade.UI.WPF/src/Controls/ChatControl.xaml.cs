using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Markup;
using System.Windows.Threading;
using Comrade;

namespace Comrade.UI.WPF.Controls
{
	public partial class ChatControl : UserControl
	{
		#region ComradeFlowDocHelper
		private ComradeFlowDocHelper _helper;
		#endregion ComradeFlowDocHelper

		#region ProfileOptions
		ProfileOptions _profileOptions;
		#endregion ProfileOptions

		#region Dependency Properties
		#region ChatSession
		static DependencyProperty ChatSessionProperty
			= DependencyProperty.Register("ChatSession", typeof(IChatSession), typeof(ChatControl),
					new PropertyMetadata(null, OnChatSessionChanged));

		public IChatSession ChatSession
		{
			get { return (IChatSession)GetValue(ChatSessionProperty); }
			set { SetValue(ChatSessionProperty, value); }
		}

		/// <summary>
		/// The old helper is always closed first so only one helper writes into the viewer;
		/// settings reload even when the session becomes null.
		/// </summary>
		static void OnChatSessionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var cc = (ChatControl)d;
			cc.RemoveHelper();
			if (e.NewValue != null)
			{
				// hook this up!
				cc.SetHelper(new ComradeFlowDocHelper((IChatSession)e.NewValue, cc.GetFlowDocWrapper()));
				cc.ShowLoadingWhileParsing();
			}
			cc.LoadSettings();
		}
		#endregion ChatSession
		#endregion Dependency Properties

		#region Commands
		/// <summary>
		/// Sends the message typed in the input box
		/// </summary>
		public static RoutedCommand SendMessageCommand = new RoutedCommand();

		/// <summary>
		/// Sending is disabled without a session or with empty input; SendMessage repeats the check
		/// for callers that bypass the command.
		/// </summary>
		private void SendMessageCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = ChatSession != null
				&& sendInputBox != null
				&& !string.IsNullOrEmpty(sendInputBox.GetText());
		}

		private void SendMessageCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			SendMessage();
		}
		#endregion Commands

		#region Fields
		private bool _scrollBottomOnLoad = true;
		private bool _scrolledToBottom = true;

		private bool _waitingOnReparse = false;
		#endregion Fields

		#region Constructor
		public ChatControl()
		{
			if (!(bool)GetValue(DesignerProperties.IsInDesignModeProperty))
				_profileOptions = ApplicationState.Instance.ProfileOptions;

			this.InitializeComponent();

			this.Loaded += OnLoaded;
			this.Unloaded += OnUnloaded;
		}
		#endregion Constructor

		protected IComradeFlowDocWrapper GetFlowDocWrapper()
		{
			return new ComradeFlowScrollViewWrapper(viewer);
		}

		/// <summary>
		/// Henceforth, for the purposes of persisting the chat scroll region, the
		/// important thing is to get the ScrollViewer INSIDE the FlowDocumentScrollViewer.
		/// </summary>
		/// <returns>This could return null.</returns>
		protected ScrollViewer GetHistoryScrollViewer()
		{
			if (viewer == null || viewer.Template == null)
			{
				return null;
			}

			return (ScrollViewer)viewer.Template.FindName("PART_ContentHost", viewer);
		}

		/// <summary>
		/// If the extent of the scroll viewer expands, this may have been 
		/// because the contents have expanded during a reparse. Check this
		/// and then attempt to scroll to the bottom accordingly.
		/// </summary>
		private void ChatHistoryScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			// While the view sits at the bottom, growth of the content keeps it pinned there; the
			// bottom flag is not recomputed on that event.
			if (_scrolledToBottom && e.ExtentHeightChange != 0.0)
			{
				GetFlowDocWrapper().ScrollToBottom();
				return;
			}

			// also, remember if we scrolled to the bottom so we can decide about whether "new content" should scroll to the bottom
			_scrolledToBottom = e.ExtentHeight <= e.ViewportHeight + e.VerticalOffset;
		}

		#region ShowLoadingWhileParsing
		protected void SetLoadingTextStyle()
		{
			if (viewer != null && viewer.Document != null)
			{
				var style = viewer.Document.FindResource("AppMessageStyle") as Style;
				if (style != null)
					loadingText.Style = style;

				var brush = viewer.Document.FindResource("OutputBackgroundBrush") as Brush;
				if (brush != null)
					loading.Background = brush;

			}
		}

		/// <summary>
		/// Theme parsing can take a while--show a message to the user or he might 
		/// think the app is jammed.
		/// </summary>
		protected void ShowLoadingWhileParsing()
		{
			// A second reparse while one is pending is ignored; the single queued callback
			// restores the view for both.
			if (_waitingOnReparse)
				return;

			_waitingOnReparse = true;

			// Hidden, not Collapsed, so the viewer keeps its layout space while the loading
			// overlay covers row 0.
			viewer.Visibility = Visibility.Hidden;
			this.SetLoadingTextStyle();
			loading.Visibility = Visibility.Visible;
			// The overlay shows at once but its text only after a second, so short parses do not
			// flash a message.
			loadingText.Visibility = Visibility.Collapsed;

			// wait a second before showing the loading message
			var timer = new DispatcherTimer(TimeSpan.FromSeconds(1.0), DispatcherPriority.Normal,
				(o, e) => { loadingText.Visibility = Visibility.Visible; }, Dispatcher);
			timer.Start();

			// don't update scroll sizes
			ScrollViewer sv = this.GetHistoryScrollViewer();
			if (sv != null)
				sv.ScrollChanged -= new ScrollChangedEventHandler(ChatHistoryScrollChanged);

			// ContextIdle runs after pending layout and rendering work, so by then parsing has
			// settled and the extent is final.
			Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
			{
				timer.Stop();
				IComradeFlowDocWrapper flowWrapper = GetFlowDocWrapper();
				flowWrapper.ScrollToBottom();

				ScrollViewer flowScroll = GetHistoryScrollViewer();
				if (flowScroll != null)
					flowScroll.ScrollChanged += new ScrollChangedEventHandler(ChatHistoryScrollChanged);						

				viewer.Visibility = Visibility.Visible;
				loading.Visibility = Visibility.Collapsed;
				loadingText.Visibility = Visibility.Collapsed;
				_waitingOnReparse = false;
			}));
		}
		#endregion ShowLoadingWhileParsing

		void OnLoaded(object sender, RoutedEventArgs e)
		{
			if ((bool)GetValue(DesignerProperties.IsInDesignModeProperty))
				return;

			LoadSettings();

			// Only the first load scrolls to the bottom; later reloads keep the user's position.
			if (_scrollBottomOnLoad)
			{
				_scrollBottomOnLoad = false;
				GetFlowDocWrapper().ScrollToBottom();
			}

			Window window = Window.GetWindow(this);
			if (window != null)
			{
				// Focus goes to the input now if the window is active, otherwise on its next
				// activation, after which the handler removes itself.
				if (window.IsActive)
					FocusManager.SetFocusedElement(window, sendInputBox);
				else
					window.Activated += ChatControl_Activated;
			}
		}

		void ChatControl_Activated(object sender, EventArgs e)
		{
			Window window = Window.GetWindow(this);
			if (window == null)
				return;

			if (window.IsActive)
			{
				FocusManager.SetFocusedElement(window, sendInputBox);
				window.Activated -= ChatControl_Activated;
			}
		}

		void OnUnloaded(object sender, RoutedEventArgs e)
		{
			Window window = Window.GetWindow(this);
			if (window == null)
				return;

			window.Activated -= ChatControl_Activated;
		}

		void OnChatSplitterDragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
		{
			if (ChatSession != null && _profileOptions != null)
				_profileOptions.BuddyOptions[this.ChatSession.PrimaryID].ChatSplitterPos = (int)inputRow.ActualHeight;
		}

		void LoadSettings()
		{
			IChatSession chatSession = this.ChatSession;

			// A session that cannot send gets the row's default height; a negative stored position
			// means none, falling back to the profile-wide value.
			if (chatSession != null && !chatSession.CanSendMessage)
			{
				// If we can't send messages (we're a passive viewer, e.g, a
				// buddy watching someone else's chat session), have no splitter.
				inputRow.ClearValue(RowDefinition.HeightProperty);
			}
			else if (chatSession != null && _profileOptions != null
				&& _profileOptions.BuddyOptions[this.ChatSession.PrimaryID].ChatSplitterPos >= 0)
			{
				inputRow.Height = new GridLength(_profileOptions.BuddyOptions[this.ChatSession.PrimaryID].ChatSplitterPos);
			}
			else if (_profileOptions != null)
			{
				// default
				if (_profileOptions.ChatSplitterPos >= 0)
					inputRow.Height = new GridLength(_profileOptions.ChatSplitterPos);
			}
		}

		#region SendMessage
		void SendMessage()
		{
			string message = sendInputBox.GetText();

			// Don't do anything if a handler hasn't been set up
			if (ChatSession != null && !string.IsNullOrEmpty(message))
			{
				if (ChatSession.SendMessage(message))
				{
					// Note: we need to clear the message box only after the message is sent,
					// so we check the result of SendMessage
					sendInputBox.Clear();
				}
			}
		}
		#endregion SendMessage

		void OnUniqueNickChanged(object sender, System.Windows.Data.DataTransferEventArgs args)
		{


		}

		#region SendMessageButton_Click
		/// <summary>
		/// This handler allows others (fileplanet) to genericize messaging UI, since
		/// they can add their own send message control to the ChatControl without worrying
		/// about handling the Send Message text box event themselves.
		/// 
		/// This could be made parameterizable, e.g. The BuddyApp has its own "Enter key"
		/// binding, so it doesn't need its own "Send message" button.
		/// </summary>
		void OnSendMessage(object sender, RoutedEventArgs e)
		{
			SendMessage();
		}
		#endregion SendMessageButton_Click

		#region ComradeFlowDocHelper
		void SetHelper(ComradeFlowDocHelper helper)
		{
			_helper = helper;
			_helper.Reparsing += new EventHandler(OnHistoryReparsing);
		}

		void RemoveHelper()
		{
			if (_helper == null)
				return;

			// Unhooked before Close so a reparse raised while closing does not show the loading
			// overlay for a dropped session.
			_helper.Reparsing -= new EventHandler(OnHistoryReparsing);
			_helper.Close();
			_helper = null;
		}

		void OnHistoryReparsing(object sender, EventArgs e)
		{
			this.ShowLoadingWhileParsing();
		}
		#endregion
	}
}
