/*
 * Runs the main window: it restores the saved size and position, binds the installed-games view
 * and the buddy list to the shared application state, and keeps the online-mode combo in step with
 * the connection. The constructor builds the local user entry first, then builds the controls,
 * then attaches the event handlers through wireEvents(true). OnClosing detaches the same handlers
 * through wireEvents(false). Persistent choices are written back to Options.Instance or to
 * ApplicationState.Instance.ProfileOptions as soon as they change. These choices cover window
 * placement, game sort, list view and splitter state. The Loaded handler re-applies the splitter
 * swap once.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.ComponentModel;
using BelbeTia.Presence;
using BelbeTia.Services;
using BelbeTia.Core;
using BelbeTia.Core.Diagnostics;
using System.Drawing.Printing;
using Comrade.UI.WPF.Controls;
using BelbeTia.Controls.WPF;

namespace Comrade.UI.WPF
{
	/// <summary>
	/// Interaction logic for MainWindow
	/// </summary>
	public partial class MainWindow : SkinnedWindow, INotifyPropertyChanged
	{
		/// <summary>
		/// Entry for the local user. initProfile creates it, wireEvents(true) calls Init on it, and
		/// wireEvents(false) calls Destroy and sets it to null, so MyInfo returns null once the
		/// window has closed.
		/// </summary>
		BuddyItem buddyItem;
		public BuddyItem MyInfo
		{
			get
			{
				return buddyItem;
			}
		}
		/// <summary>
		/// Static routed commands, each paired with an Executed and a CanExecute handler further
		/// down.
		/// </summary>
		public static RoutedCommand MemoryCheckCmd = new RoutedCommand();
		public static RoutedCommand SkinSwitchCmd = new RoutedCommand();
		public static RoutedCommand SkinReloadCmd = new RoutedCommand();

		/// <summary>
		/// Copies the connected profile's ID only when every link of
		/// App.State.Connection.ConnectedProfile is non-null. Otherwise it uses the placeholder ID
		/// -1 and the name "User". It has to run before wireEvents(true), which calls Init on the
		/// entry.
		/// </summary>
		public void initProfile()
        {
			buddyItem = new BuddyItem();
			if (App.State != null && App.State.Connection != null && App.State.Connection.ConnectedProfile != null)
			{
				buddyItem.ID = App.State.Connection.ConnectedProfile.ID;
			}
			else
			{
				buddyItem.ID = -1;
				buddyItem.Name = "User";
			}
		}


		/// <summary>
		/// True only while Connection_StatusChanged assigns the combo. ComboBox_SelectionChanged
		/// reads it so that it records a metric for user picks only.
		/// </summary>
		bool onlineModeSetInCode = false;
		/// <summary>
		/// Null until the games context menu first opens. sortGames uses it to close that menu
		/// after a sort is chosen.
		/// </summary>
		ContextMenu gamesContextMenu = null;
		ItemDragDropManager itemDragDropManager;
		/// <summary>
		/// Topmost is set from the options before InitializeComponent. The saved location and size
		/// are applied only when each value is positive, so a stored X of 0 leaves Left at its
		/// designed value.
		/// </summary>
		public MainWindow()
		{
			initProfile();
			this.Topmost = Options.Instance.AlwaysOnTop;
			
			InitializeComponent();
			if (Options.Instance.StartLocation.X > 0)
				Left = Options.Instance.StartLocation.X;
			if (Options.Instance.StartLocation.Y > 0)
				Top = Options.Instance.StartLocation.Y;
			if (Options.Instance.StartSize.Width > 0)
				Width = Options.Instance.StartSize.Width;
			if (Options.Instance.StartSize.Height > 0)
				Height = Options.Instance.StartSize.Height;
			// Restores the saved sort through the enum's name:
			// GameSortOption.MostPlayed.ToString() gives "MostPlayed", which sortGames maps to
			// PlayDuration descending. Alphabetical falls to the default case, Name ascending.
			sortGames(ApplicationState.Instance.ProfileOptions.GameSort.ToString());
			((CollectionViewSource)Resources["installedGames"]).Source = App.State.DigitalLibraryManager.Items;
			buddyList.ItemsSource = App.State.BuddyList;
			GameComradeSplitter.IsEnabled = !ApplicationState.Instance.ProfileOptions.BuddyListSplitterLocked;
			noticesControl.DataContext = App.State.Notices;
			// A direct call syncs the combo with the current online mode before the StatusChanged
			// subscription exists. Because the call sets the code flag, no metric is recorded.
			Connection_StatusChanged(this, EventArgs.Empty);
			itemDragDropManager = new ItemDragDropManager();
			itemDragDropManager.ListBox = buddyList;
			// This must come after InitializeComponent because it hooks buddyList. The attach
			// branch does not null-check App.State.Connection, unlike the detach branch.
			wireEvents(true);

			// MainWindow_Loaded unsubscribes itself, so its work runs only on the first load.
			Loaded += new RoutedEventHandler(MainWindow_Loaded);
			SizeChanged += new SizeChangedEventHandler(MainWindow_SizeChanged);
			LocationChanged += new EventHandler(MainWindow_LocationChanged);
		}

		/// <summary>
		/// The position is saved only in the Normal state, so a maximized or minimized placement
		/// never overwrites the restore position. The int casts truncate, so a Left of 100.7 is
		/// stored as 100.
		/// </summary>
		void MainWindow_LocationChanged(object sender, EventArgs e)
		{
			if (WindowState == WindowState.Normal)
				Options.Instance.StartLocation = new System.Drawing.Point((int)Left, (int)Top);
		}

		/// <summary>
		/// Uses the same Normal-only rule as the location handler, storing the actual rendered size
		/// truncated to whole units.
		/// </summary>
		void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (WindowState == WindowState.Normal)
				Options.Instance.StartSize = new System.Drawing.Size((int)ActualWidth, (int)ActualHeight);
		}

		/// <summary>
		/// Shows the home window after the main window is on screen. The swap is re-applied here
		/// because BuddyListSwapElementsClick only toggles the stored flag alongside each swap.
		/// </summary>
		void MainWindow_Loaded(object sender, RoutedEventArgs e)
		{
			EnsureVisible(this);
			HomeWindow.ShowWindow();

			if (ApplicationState.Instance.ProfileOptions.BuddyListSplitterSwap)
                GameComradeSplitter.SwapElements();

			Loaded -= MainWindow_Loaded;
		}

		/// <summary>
		/// Keeps attach and detach symmetric. Removing with a freshly created delegate works
		/// because delegate equality compares the target and the method. The detach side guards
		/// against a null buddyList and a null connection, so it is safe to run late in shutdown.
		/// </summary>
		private void wireEvents(bool attach)
		{
			if (attach)
			{
				if (buddyItem != null)
					buddyItem.Init();
                UIEvents.ProfileServiceOptionChanged += new PropertyChangedEventHandler(UIEvents_ProfileServiceOptionChanged);
                buddyList.KeyDown += new KeyEventHandler(buddyList_KeyDown);
				App.State.Connection.StatusChanged += new EventHandler(Connection_StatusChanged);
				App.State.Connection.StateChanged += new EventHandler(Connection_StateChanged);
				Options.Instance.PropertyChanged += new PropertyChangedEventHandler(Options_PropertyChanged);
			}
			else
			{
				if (buddyItem != null)
					buddyItem.Destroy();
				buddyItem = null;
                UIEvents.ProfileServiceOptionChanged -= new PropertyChangedEventHandler(UIEvents_ProfileServiceOptionChanged);
                if (buddyList != null)
                    buddyList.KeyDown -= new KeyEventHandler(buddyList_KeyDown);
				if (App.State.Connection != null)
				{
					App.State.Connection.StatusChanged -= new EventHandler(Connection_StatusChanged);
					App.State.Connection.StateChanged -= new EventHandler(Connection_StateChanged);
				}
				Options.Instance.PropertyChanged -= new PropertyChangedEventHandler(Options_PropertyChanged);
			}
		}

		/// <summary>
		/// Applies the AlwaysOnTop option whenever it changes. alwaysOnTop_Click only flips the
		/// option and relies on this handler to update Topmost.
		/// </summary>
		void Options_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "AlwaysOnTop")
				this.Topmost = Options.Instance.AlwaysOnTop;
		}

		/// <summary>
		/// Returns early when the combo already shows the current mode, so no redundant
		/// SelectionChanged is raised. Otherwise the flag wraps the assignment so that the
		/// selection handler knows the change came from code. The handler still passes the mode to
		/// SetOnlineMode.
		/// </summary>
		void Connection_StatusChanged(object sender, EventArgs e)
		{
			OnlineMode om = App.State.GetOnlineMode();
			if (om.Equals(onlineModeCombo.SelectedItem))
				return;

			onlineModeSetInCode = true;
			onlineModeCombo.SelectedItem = om;
			onlineModeSetInCode = false;
		}

		/// <summary>
		/// After a drop the reconnect offer shows with the player's nick and the time the connection
		/// dropped, until the connection is back; a log off brings the login window instead.
		/// </summary>
		void Connection_StateChanged(object sender, EventArgs e)
		{
			// A null ConnectionLost hides the reconnect panel. A value shows the panel and fills
			// it in. ConnectedProfile is read without a check, so this path relies on a profile
			// being present whenever ConnectionLost is set.
			DateTime? lost = App.State.ConnectionLost;
			reconnecting.Visibility = lost == null ? Visibility.Collapsed : Visibility.Visible;
			if (lost == null)
				return;
			// ToShortTimeString formats the time with the current culture.
			reconnecting.reconnectTime.Text = "Disconnected at " + lost.Value.ToShortTimeString();
			reconnecting.reconnectNick.Text = App.State.Connection.ConnectedProfile.UniqueNick;
		}

        /// <summary>
        /// Right or + expands a collapsed group, Left or - collapses an expanded one, and Return
        /// toggles. Non-group selections are ignored. e.Handled is never set, so the key keeps
        /// routing to other handlers.
        /// </summary>
        void buddyList_KeyDown(object sender, KeyEventArgs e)
        {
            Group group = null;
            switch (e.Key)
            {
                case Key.Right:
                case Key.Add:
                    group = buddyList.SelectedItem as Group;
                    if (group == null || group.Expanded)
                        break;
                    group.Expanded = true;
                    break;
                case Key.Left:
                case Key.Subtract:
                    group = buddyList.SelectedItem as Group;
                    if (group == null || !group.Expanded)
                        break;
                    group.Expanded = false;
                    break;
                case Key.Return:
                    group = buddyList.SelectedItem as Group;
                    if (group == null)
                        break;
                    group.Expanded = !group.Expanded;
                    break;
            }
        }

        /// <summary>
        /// Re-sorts on any profile service option change, whatever its property name, using the
        /// stored GameSort value.
        /// </summary>
        void UIEvents_ProfileServiceOptionChanged(object sender, PropertyChangedEventArgs e)
        {
            sortGames(App.State.ProfileOptions.GameSort.ToString());
        }

		#region Events

		/// <summary>
		/// The left-button check matters because DragMove throws InvalidOperationException when the
		/// left mouse button is not down.
		/// </summary>
		void MoveMe(object sender, MouseButtonEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed)
				this.DragMove();
		}

		/// <summary>
		/// The base call runs first so that Closing subscribers can cancel. Handlers are detached
		/// only when the close will really happen.
		/// </summary>
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			base.OnClosing(e);
			if (!e.Cancel)
				wireEvents(false);
		}

		#region Max Mins
		/// <summary>
		/// Minimizing with HideWhenMinimized set hides the window and removes its taskbar button.
		/// Returning to Normal shows it and restores the button. Maximized changes neither.
		/// </summary>
		protected override void OnStateChanged(EventArgs e)
		{
			base.OnStateChanged(e);
			// --- Minimized behavior ---
			if (WindowState == WindowState.Minimized && Options.Instance.HideWhenMinimized)
			{
				this.Hide();
				this.ShowInTaskbar = false;
			}

			// --- Restore to normal behavior ---
			if (WindowState == WindowState.Normal)
			{
				this.Show();
                ShowInTaskbar = true;
			}
		}
        #endregion
        #region Memory Check
        /// <summary>
        /// The second collection reclaims objects that became unreachable only after their
        /// finalizers ran during WaitForPendingFinalizers.
        /// </summary>
        private void MemoryCheckCmdExecuted(object target, ExecutedRoutedEventArgs e)
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }

        private void MemoryCheckCmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
        #endregion

        #region SkinChange
        private void SkinSwitchCmdExecuted(object target, ExecutedRoutedEventArgs e)
        {
        }

        /// <summary>
        /// Reports false, so any command source bound to SkinSwitchCmd stays disabled. The skin
        /// reload pair below does the same.
        /// </summary>
        private void SkinSwitchCmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
        }
        #endregion

        #region SkinReload
        private void SkinReloadCmdExecuted(object target, ExecutedRoutedEventArgs e)
        {
        }

        private void SkinReloadCmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = false;
        }
		#endregion

		#endregion



		private void ShowOfflineButton_Click(object sender, RoutedEventArgs e)
		{

		}

		private void ShowProfileButton_Click(object sender, RoutedEventArgs e)
		{
			HomeWindow.ShowProfile(-1);
		}

		/// <summary>
		/// Flips the stored option only. Options_PropertyChanged then applies the new value to
		/// Topmost.
		/// </summary>
		private void alwaysOnTop_Click(object sender, EventArgs e)
		{
			Options.Instance.AlwaysOnTop = !Options.Instance.AlwaysOnTop;
		}

		#region SortGames
		/// <summary>
		/// Does nothing unless the games view supports sorting and the sender is a MenuItem with a
		/// CommandParameter. The parameter's string is then passed straight to sortGames.
		/// </summary>
		private void sortGames_Click(object sender, RoutedEventArgs e)
		{
			if (!gamesListBox.Items.CanSort)
				return;
			MenuItem menuItem = sender as MenuItem;
			if (menuItem == null)
				return;
			if (menuItem.CommandParameter == null)
				return;
			sortGames(menuItem.CommandParameter.ToString());
		}

		/// <summary>
		/// Maps a sort name to a bound property, a direction and the persisted option. "LastPlayed"
		/// sorts by LastPlayed descending and "MostPlayed" by PlayDuration descending. Any other
		/// name, such as "Alphabetical", sorts by Name ascending. The option is stored before the
		/// view is touched.
		/// </summary>
		private void sortGames(string sort)
		{
			ListSortDirection direction = ListSortDirection.Ascending;
            GameSortOption option;
			switch (sort)
			{
				case "LastPlayed":
					sort = "LastPlayed";
					direction = ListSortDirection.Descending;
                    option = GameSortOption.LastPlayed;
					break;
				case "MostPlayed":
					sort = "PlayDuration";
					direction = ListSortDirection.Descending;
                    option = GameSortOption.MostPlayed;
					break;
				default:
					sort = "Name";
                    option = GameSortOption.Alphabetical;
					break;
			}
            ApplicationState.Instance.ProfileOptions.GameSort = option;
			if (gamesContextMenu != null)
				gamesContextMenu.IsOpen = false;
			// DeferRefresh batches the Clear and the Add so the view refreshes once on dispose
			// rather than after each change.
			using (gamesListBox.Items.DeferRefresh())
			{
				SortDescription sd = new SortDescription(sort, direction);
				gamesListBox.Items.SortDescriptions.Clear();
                gamesListBox.Items.SortDescriptions.Add(sd);
			}
		}
		#endregion

		/// <summary>
		/// The type check also rejects a null selection. SetOnlineMode runs for both user and
		/// programmatic changes, but the metric is tracked only when onlineModeSetInCode is false.
		/// </summary>
		private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (onlineModeCombo.SelectedItem is OnlineMode)
			{
				OnlineMode onlineMode = (OnlineMode)onlineModeCombo.SelectedItem;
				App.State.SetOnlineMode(onlineMode);
				if (!onlineModeSetInCode)
					Metrics.TrackAction(this.GetType().ToString(), "comrade://SetOnlineMode");
			}
		}
		
		private void editProfile_Click(object sender, RoutedEventArgs e)
		{
			ApplicationState.Instance.ShowEditProfileForm();
		}

		/// <summary>
		/// Only stores the view choice, and GameListViewText_Click stores the other value.
		/// </summary>
		private void GameListViewIcon_Click(object sender, RoutedEventArgs e)
		{
            ApplicationState.Instance.ProfileOptions.GameListView = GameListViewOption.Icon;
		}

		private void GameListViewText_Click(object sender, RoutedEventArgs e)
		{
            ApplicationState.Instance.ProfileOptions.GameListView = GameListViewOption.Line;
		}

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;
		protected virtual void OnPropertyChanged(string property)
		{
			if (this.PropertyChanged != null)
				this.PropertyChanged(this, new PropertyChangedEventArgs(property));
		}

		#endregion

		private void FindGamesButton_Click(object sender, RoutedEventArgs e)
		{
			HomeWindow.ShowFindGames();
		}

		private void FindComradesButton_Click(object sender, RoutedEventArgs e)
		{
            HomeWindow.ShowFindBuddy();
		}

		private void StartVoiceButton_Click(object sender, RoutedEventArgs e)
		{

		}

        /// <summary>
        /// Resolves the Service from the clicked control's DataContext through GetService. The
        /// result can be null and is passed on unchanged.
        /// </summary>
        private void GameInfoButton_Click(object sender, RoutedEventArgs e)
        {
            Control control = sender as Control;
            if(control == null)
                return;
            BelbeTia.Services.Service service = GetService(control.DataContext);
            HomeWindow.ShowGameInfoControl(service);
        }

        /// <summary>
        /// Accepts three data shapes: a DigitalItem (through its ServiceItem), a Service, or a
        /// ServiceItem. It returns null for a DigitalItem without a ServiceItem and for any other
        /// object, including null.
        /// </summary>
        private Service GetService(object datacontext)
        {
            if (datacontext is Comrade.DigitalLibrary.DigitalItem)
            {
                Comrade.DigitalLibrary.DigitalItem di = (Comrade.DigitalLibrary.DigitalItem)datacontext;
                if (di.ServiceItem != null)
                    return di.ServiceItem.Service;
                else
                    return null;
            }
            else if (datacontext is Service)
                return (Service)datacontext;
            else if (datacontext is ServiceItem)
                return ((ServiceItem)datacontext).Service;
            else return null;
        }

		#region Buddy List Context Menu

		/// <summary>
		/// Toggles the stored lock. The splitter is enabled exactly when the lock is off, which
		/// matches the state the constructor sets up.
		/// </summary>
		private void LockSplitterItem_Click(object sender, RoutedEventArgs e)
		{
            ApplicationState.Instance.ProfileOptions.BuddyListSplitterLocked = !ApplicationState.Instance.ProfileOptions.BuddyListSplitterLocked;
            GameComradeSplitter.IsEnabled = !ApplicationState.Instance.ProfileOptions.BuddyListSplitterLocked;
        }

		private void createGroup_Click(object sender, RoutedEventArgs e)
		{
			BuddyListActionHandler.CreateGroup(sender);
		}

		private void manage_Click(object sender, RoutedEventArgs e)
		{
			ApplicationState.Instance.GotoURL("http://community.example/Ambassadors", true);
		}
		#endregion

		#region Buddy Context Menu

		private void copyMenuItem_Loaded(object sender, RoutedEventArgs e)
		{
			BuddyListActionHandler.CreateGroupListMenu(sender, true);
		}

		private void moveMenuItem_Loaded(object sender, RoutedEventArgs e)
		{
			BuddyListActionHandler.CreateGroupListMenu(sender, false);
		}

		/// <summary>
		/// Shows the menu item only for an Item whose parent group is not read-only. item.Parent is
		/// read without a null check.
		/// </summary>
		private void removeFromGroupMenuItem_Loaded(object sender, RoutedEventArgs e)
		{
			MenuItem menuItem = (MenuItem)sender;
			Item item = menuItem.DataContext as Item;
			menuItem.Visibility = item != null && item.Parent.ReadOnly == false ? Visibility.Visible : Visibility.Collapsed;
		}

		private void remove_Click(object sender, RoutedEventArgs e)
		{
			MenuItem menuItem = (MenuItem)sender;
			Item item = menuItem.DataContext as Item;
			BuddyListActionHandler.Delete(item, false);
		}
		#endregion

		#region Group Context Menu

		/// <summary>
		/// Toggles whether offline buddies are collected, but only when profile options exist.
		/// </summary>
		private void showOffline_Click(object sender, RoutedEventArgs e)
		{
			if (ApplicationState.Instance.ProfileOptions != null)
			{
				ApplicationState.Instance.ProfileOptions.CollectOfflineBuddies = !ApplicationState.Instance.ProfileOptions.CollectOfflineBuddies;
			}
		}

		/// <summary>
		/// Opens a teamcast window only for user-created buddy groups. Any other group type, or a
		/// null result, is ignored.
		/// </summary>
		private void teamcast_Click(object sender, RoutedEventArgs e)
		{
			Group g = BuddyListActionHandler.GetGroupFromSender(sender);
			if (!(g is Comrade.UserBuddyGroup))
				return;
			TeamcastWindow t = new TeamcastWindow((Comrade.UserBuddyGroup)g);
			t.Show();
		}

		/// <summary>
		/// Removes the group from its parent's item collection. A null group, or one without a
		/// parent, is left alone.
		/// </summary>
		private void deleteGroup_Click(object sender, RoutedEventArgs e)
		{
			Group g = BuddyListActionHandler.GetGroupFromSender(sender);
			if (g == null || g.Parent == null)
				return;
			g.Parent.Items.Remove(g);
		}

		private void renameGroup_Click(object sender, RoutedEventArgs e)
		{
			BuddyListActionHandler.RenameGroup(BuddyListActionHandler.GetGroupFromSender(sender));
		}
		#endregion

		/// <summary>
		/// Responds only to the left button, and only when GetSelectedDataContext confirms that the
		/// pointer is over the selected row. A group toggles its expansion, while a buddy opens
		/// chat using the buddy's ID as the command parameter.
		/// </summary>
		private void BuddyListMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (e.ChangedButton != MouseButton.Left)
				return;
			
			Item item = GetSelectedDataContext(sender) as Item;
			if (item == null)
				return;
			
			if (item is Group)
			{
				Group g = (Group)item;
				g.Expanded = !g.Expanded;
				e.Handled = true;
			}
			else if (item is BuddyItem)
			{
				ComradeCommands.ShowGpChat.Execute(item.ID, this);
				e.Handled = true;
			}
		}

		private void BuddyListKeyDown(object sender, KeyEventArgs e)
		{
			ListBox listbox = sender as ListBox;
			if (listbox == null)
				return;
			Item item = listbox.SelectedItem as Item;
			if (item == null)
				return;
			if (!(item is BuddyItem))
				return;
			if ((e.IsRepeat == false && e.Key == Key.Return && e.KeyboardDevice.Modifiers == ModifierKeys.None)
				|| (e.Key == Key.M && e.KeyboardDevice.Modifiers == ModifierKeys.Control))
			{
				ComradeCommands.ShowGpChat.Execute(item.ID, this);
				e.Handled = true;
			}
			else if (e.IsRepeat == false && e.Key == Key.I && e.KeyboardDevice.Modifiers == ModifierKeys.Control)
			{
				ComradeCommands.ShowPlayerProfile.Execute(item.ID, this);
				e.Handled = true;
			}
		}

		/// <summary>
		/// Launches the game only when the double-clicked row is a DigitalItem that has a
		/// ServiceItem. It passes that item's Service to the command.
		/// </summary>
		private void GameListMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			ListBox listbox = sender as ListBox;
			if (listbox == null)
				return;

			if (e.ChangedButton != MouseButton.Left)
				return;

			Comrade.DigitalLibrary.DigitalItem game = GetSelectedDataContext(sender) as Comrade.DigitalLibrary.DigitalItem;
			if (game == null || game.ServiceItem == null)
				return;
			ComradeCommands.LaunchGame.Execute(game.ServiceItem.Service, this);
			e.Handled = true;
		}

		/// <summary>
		/// Uses GetService on the selection, so DigitalItem, Service and ServiceItem rows all work.
		/// The two key tests are separate ifs, but their keys differ, so at most one command runs
		/// per key press.
		/// </summary>
		private void GameListKeyDown(object sender, KeyEventArgs e)
		{
			ListBox listbox = sender as ListBox;
			if (listbox == null)
				return;

			Service game = GetService(listbox.SelectedItem);
			if (game == null)
				return;

			if ((e.IsRepeat == false && e.Key == Key.Return && e.KeyboardDevice.Modifiers == ModifierKeys.None)
				|| (e.Key == Key.M && e.KeyboardDevice.Modifiers == ModifierKeys.Control))
			{
				ComradeCommands.LaunchGame.Execute(game, this);
				e.Handled = true;
			}

			if (e.IsRepeat == false && e.Key == Key.I && e.KeyboardDevice.Modifiers == ModifierKeys.Control)
			{
				ComradeCommands.ShowGameInfo.Execute(game, this);
				e.Handled = true;
			}
		}

		/// <summary>
		/// Shows a page in the home window's frame, sliding it in from (left, top) and growing it
		/// from the point (x, y) of a width by height area over the given time.
		/// </summary>
		public void NavigateFromPoint(FrameworkElement page, double top, double left, double width, double height, double x, double y, TimeSpan duration)
		{
			// The scale starts at 0 around (x, y) and the translate starts at (left, top); both
			// animate to identity. With left 200, top 50 and 300 ms, the page begins 200 right and
			// 50 down at zero size and settles at full size in place. One animation instance
			// drives both scale axes.
			ScaleTransform scale = new ScaleTransform(0, 0, x, y);
			TranslateTransform slide = new TranslateTransform(left, top);
			TransformGroup group = new TransformGroup();
			group.Children.Add(scale);
			group.Children.Add(slide);
			page.RenderTransform = group;
			HomeWindow.Navigate(page);

			DoubleAnimation grow = new DoubleAnimation(0, 1, duration);
			scale.BeginAnimation(ScaleTransform.ScaleXProperty, grow);
			scale.BeginAnimation(ScaleTransform.ScaleYProperty, grow);
			slide.BeginAnimation(TranslateTransform.XProperty, new DoubleAnimation(left, 0, duration));
			slide.BeginAnimation(TranslateTransform.YProperty, new DoubleAnimation(top, 0, duration));
		}

		/// <summary>
		/// Returns the selected row's data only while the pointer is over that row's container.
		/// ContainerFromIndex returns null when no container is generated for the index, and that
		/// case yields null too.
		/// </summary>
		protected static object GetSelectedDataContext(object sender)
		{
			ListBox listbox = sender as ListBox;
			if (listbox == null)
				return null;
			if (listbox == null || listbox.SelectedIndex < 0)
				return null;

			ListBoxItem selectedListBoxItem = listbox.ItemContainerGenerator.ContainerFromIndex(listbox.SelectedIndex) as ListBoxItem;
			if (selectedListBoxItem == null || !selectedListBoxItem.IsMouseOver)
				return null;

			return selectedListBoxItem.DataContext;
		}

		/// <summary>
		/// Stores the top row's length computed by the splitter after each drag. topRow_Initialized
		/// reads the value back on the next start.
		/// </summary>
		private void GameComradeSplitter_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
		{
            ApplicationState.Instance.ProfileOptions.BuddyListSplitterPos = GameComradeSplitter.GetProperLength(GridSplitterExDirection.CalculateTopRow).Value;
		}

        /// <summary>
        /// A negative stored value means no saved position, so the XAML height is kept. A stored 0
        /// is applied and gives a zero-height top row.
        /// </summary>
        private void topRow_Initialized(object sender, EventArgs e)
        {
            double value = ApplicationState.Instance.ProfileOptions.BuddyListSplitterPos;
            if (value >= 0)
                topRow.Height = new GridLength(value);
        }
	
        /// <summary>
        /// Swaps the two panes and flips the stored flag so that MainWindow_Loaded repeats the swap
        /// on the next start.
        /// </summary>
        private void BuddyListSwapElementsClick(object sender, RoutedEventArgs e)
        {
            GameComradeSplitter.SwapElements();
            ApplicationState.Instance.ProfileOptions.BuddyListSplitterSwap = !ApplicationState.Instance.ProfileOptions.BuddyListSplitterSwap;
        }

		/// <summary>
		/// Takes the Service from the command source's parameter. A missing or non-Service
		/// parameter is passed on as null.
		/// </summary>
		private void ShowAccountLinkForm(object sender, RoutedEventArgs e)
		{
			ICommandSource control = sender as ICommandSource;
			if(control == null)
				return;
			Service service = control.CommandParameter as Service;
			ApplicationState.Instance.ShowAccountLinkForm(service);
		}

		/// <summary>
		/// Remembers the most recently opened games menu so that sortGames can close it.
		/// </summary>
		private void gamesContextMenu_Opened(object sender, RoutedEventArgs e)
		{
			gamesContextMenu = sender as ContextMenu;
		}

        /// <summary>
        /// Accepts an item only when it is a DigitalItem with a ServiceItem whose Service is
        /// installed and supported by the application state. Service itself is read without a null
        /// check.
        /// </summary>
        private void filterInstalledGames(object sender, FilterEventArgs e)
        {
            Comrade.DigitalLibrary.DigitalItem di = e.Item as Comrade.DigitalLibrary.DigitalItem;
            e.Accepted = (di != null && di.ServiceItem != null && di.ServiceItem.Service.Installed && ApplicationState.IsServiceSupported(di.ServiceItem.Service));
        }
    }
}
