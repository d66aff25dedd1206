/*
 * Drives a server browser page: a filtered game list, a data-source list of server tabs, the
 * server list and info tabs for the selected server (details, players, rules). Loaded hooks the
 * events, publishes the static instance that ShowServer reaches, selects the game saved in the
 * profile and opens the profile's source tab; Unloaded undoes each of these. Picking a game sets
 * Service, which saves the outgoing settings first. Switching source tabs stores the scroll offset
 * and selected address for the old tab, then re-sorts and reselects the remembered server.
 * Selecting a server moves a PropertyChanged subscription onto it so its updates refresh the info
 * tabs, and redial updates can launch a join.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;
using Comrade.SmartMatch;
using System.IO;
using System.Windows.Input;
using BelbeTia.Services;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using BelbeTia.Controls.WPF;
using BelbeTia.Core.Diagnostics;
using BelbeTia.Presence;
using BelbeTia.Servers;

namespace Comrade.UI.WPF.SmartMatch
{
	public partial class SmartMatchControl : UserControl
	{
		#region Fields

		/// <summary>
		/// Created in the constructor before InitializeComponent and never replaced; it holds the
		/// service, current data source, server list and search state that the rest of the control
		/// reads and writes.
		/// </summary>
		private global::Comrade.SmartMatch.SmartMatchInfo smartMatchInfo;

		/// <summary>
		/// Gets its RuleTranslator when Service is set to a game and its RulesHash from
		/// UpdateServerInfoTabs whenever the shown server changes.
		/// </summary>
		private TranslatedRulesList translatedRulesList = new TranslatedRulesList();

		/// <summary>
		/// Used for remembering what servers were selected when the tabs are changed.
		/// </summary>
		private string[] lastServer = new string[5];
		/// <summary>
		/// Used for remembering what the scroll view offset is for each tab.
		/// </summary>
		private double[] scrollOffset = new double[5];
		/// <summary>
		/// Used for restoring the scroll bar.
		/// </summary>
		private int callbackCount = 0;

		/// <summary>
		/// Compared with ProfileOptions.RedialNotify; only when they are equal is the notify dialog
		/// shown before a redial join.
		/// </summary>
		public const int RedialNotifyValue = 1;

		/// <summary>
		/// The currently selected server (could be null).  If it has no server data yet, it is queried when selected.
		/// </summary>
		private ServerInfo _lastSelectedServerInfo = null;
		/// <summary>
		/// Setting this is how a new selection reaches the info tabs: the PropertyChanged
		/// subscription moves from the old server to the new one, so only the selected server's
		/// updates re-render them.
		/// </summary>
		private ServerInfo LastSelectedServerInfo
		{
			get
			{
				return _lastSelectedServerInfo;
			}
			set
			{
				// Re-setting the same server returns here, so it is neither queried again nor
				// subscribed twice.
				if (_lastSelectedServerInfo == value) return;
				if (_lastSelectedServerInfo != null)
				{
					_lastSelectedServerInfo.PropertyChanged -= lastSelectedServerInfo_PropertyChanged;
				}
				_lastSelectedServerInfo = value;
				if (_lastSelectedServerInfo != null)
				{
					if (_lastSelectedServerInfo != null)
					{
						// A server with no data is queried once through the current Service; the
						// result is stored on it, so selecting it again does not query again.
						if (_lastSelectedServerInfo.ServerData == null) _lastSelectedServerInfo.ServerData = App.State.ServerManager.SingleServerQuery(Service, LastSelectedServerInfo.JoinIPAndPort, true);
						_lastSelectedServerInfo.PropertyChanged += lastSelectedServerInfo_PropertyChanged;
					}
				}
				// Runs for null too, which clears the rules hash.
				UpdateServerInfoTabs(_lastSelectedServerInfo);
			}
		}
		#endregion

		#region Commands

		public static RoutedCommand RestoreDefaultSearchCommand = new RoutedCommand("RestoreDefaultSearchCommand", typeof(SmartMatchControl));

		/// <summary>
		/// Always executable; executing resets the search to its defaults and then saves the
		/// settings.
		/// </summary>
		private void CanExecuteRestoreDefaultSearchCommand(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}
		private void ExecutedRestoreDefaultSearchCommand(object sender, ExecutedRoutedEventArgs e)
		{
			RestoreDefaultSearch();
		}


		/// <summary>
		/// Removes the selected server after a yes/no confirm. The backing store depends on the
		/// current data source: favorites and recents are keyed by the join address, redial by the
		/// server data.
		/// </summary>
		private void DeleteExecuted(object target, ExecutedRoutedEventArgs e)
		{
			ServerInfo serverInfo = (ServerInfo)serverList.SelectedItem;
			if (serverInfo == null) return;
			MessageBoxResult result = MessageBox.Show(String.Format("Remove server: \n {0}?", serverInfo.Name), "Remove", MessageBoxButton.YesNo);
			if (result != MessageBoxResult.Yes) return;

			switch (smartMatchInfo.CurrentDataSource)
			{
				case SmartMatchTab.Favorites:
					SmartMatchInfo.ProfileServers.Favorites.Remove(serverInfo.JoinIPAndPort);
					break;
				case SmartMatchTab.Recents:
					SmartMatchInfo.ProfileServers.Recents.Remove(serverInfo.JoinIPAndPort);
					break;
				case SmartMatchTab.Redial:
					App.State.ServerManager.Redial.Remove(serverInfo.ServerData);
					break;
			}
			// For any other data source the server leaves only the shown list.
			smartMatchInfo.ServerInfoList.Remove(serverInfo);

			e.Handled = true;
		}
		private void DeleteCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}
		#endregion

		public TranslatedRulesList TranslatedRulesList
		{
			get { return translatedRulesList; }
			set { translatedRulesList = value; }
		}

		/// <summary>
		/// Ignored in the designer and a no-op for the same value. On a switch, the outgoing game's
		/// settings are saved before the new service is set; setting null (as Unloaded does) saves
		/// and stops there, leaving the rule translator as it was.
		/// </summary>
		public BelbeTia.Services.Service Service
		{
			get { return smartMatchInfo.Service; }
			set
			{
				if ((bool)GetValue(DesignerProperties.IsInDesignModeProperty)) return;
				if (value == smartMatchInfo.Service) return;
				if (Service != null) SaveSettings();
				smartMatchInfo.Service = value;
				if (value == null) return;
				translatedRulesList.RuleTranslator = value.RuleTranslator;
			}
		}
		public global::Comrade.SmartMatch.SmartMatchInfo SmartMatchInfo
		{
			get { return smartMatchInfo; }
		}

		public SmartMatchControl()
		{
			smartMatchInfo = new global::Comrade.SmartMatch.SmartMatchInfo();
			InitializeComponent();
			// Design mode stops here, before anything touches App.State.
			if ((bool)GetValue(DesignerProperties.IsInDesignModeProperty)) return;

			// The games are the installed ones; Loaded selects one.
			((CollectionViewSource)Resources["smartMatchGames"]).Source = App.State.ServiceCollections.InstalledGames;
			this.Loaded += SmartMatchControl_Loaded;
			this.Unloaded += SmartMatchControl_Unloaded;
			// The rules list starts sorted by the Rule column ascending; clicking that header
			// again flips the direction.
			currentRulesHeader = "Rule";
			sort(rulesListView, currentRulesHeader, ListSortDirection.Ascending);
			updateServerListSort();

			// Each tab's remembered offset starts at the top.
			for (int i = 0; i < scrollOffset.Length; i++)
			{
				scrollOffset[i] = 0d;
			}
			// With no remembered servers yet, this sorts the list and selects index 0.
			OnDataSourceUpdated();
		}

		/// <summary>
		/// Static entry point: it switches the profile to the Buddies tab, and if no control
		/// exists yet the address is kept for Loaded.
		/// </summary>
		public static void ShowServer(string joinIPAndPort)
		{
			App.State.ProfileOptions.LastSmartMatchTab = SmartMatchTab.Buddies;
			// _instance is set only while a control is loaded, so with none the address waits in
			// _joinIPAndPort and Loaded replays it.
			if (_instance != null)
				_instance.showServer(joinIPAndPort);
			else
				_joinIPAndPort = joinIPAndPort;
		}

		// Temporary value that gets set until the SmartMatchControl is loaded...
		private static string _joinIPAndPort;
		/// <summary>
		/// A single static slot: the last control loaded is the one ShowServer reaches, and
		/// Unloaded clears it.
		/// </summary>
		private static SmartMatchControl _instance = null;

		/// <summary>
		/// Clears the pending address first so Loaded will not replay it, then scans the current
		/// server list and selects the first entry whose join address matches; with no match the
		/// selection stays as it was.
		/// </summary>
		public void showServer(string joinIPAndPort)
		{
			_joinIPAndPort = null;
			// Look for the matching server...
			foreach (ServerInfo serverInfo in serverList.Items)
			{
				if (serverInfo.JoinIPAndPort == joinIPAndPort)
				{
					serverList.SelectedItem = serverInfo;
					break;
				}
			}
			
		}

		/// <summary>
		/// False until the first source-tab selection change, so that change is not logged as a tab
		/// view.
		/// </summary>
		private bool tabSet = false;

		/// <summary>
		/// Puts back what Unloaded took away, as a tab switch unloads the page: the events, the
		/// instance ShowServer reaches and the game.
		/// </summary>
		private void SmartMatchControl_Loaded(object sender, RoutedEventArgs e)
		{
			wireEvents(true);
			_instance = this;
			App.State.ProfileOptions.PropertyChanged += ProfileOptions_PropertyChanged;
			// The game is chosen first, so Service is set before a pending server is looked for
			// and the source tab is selected.
			selectSmartMatchGame();
			if (_joinIPAndPort != null)
				showServer(_joinIPAndPort);
			// The source list opens on the profile's tab, as the Show* calls set it.
			dataSourceList.SelectedIndex = (int)App.State.ProfileOptions.LastSmartMatchTab;
		}

		/// <summary>
		/// Setting LastSelectedServerInfo to null drops the subscription on the selected server,
		/// and setting Service to null saves the settings. The LayoutUpdated handler is removed in
		/// case the scroll restore had not finished.
		/// </summary>
		private void SmartMatchControl_Unloaded(object sender, RoutedEventArgs e)
		{
			wireEvents(false);
			_instance = null;
			App.State.ProfileOptions.PropertyChanged -= ProfileOptions_PropertyChanged;
			LastSelectedServerInfo = null;
			Service = null;
			this.LayoutUpdated -= SmartMatchControl_LayoutUpdated;
		}

		/// <summary>
		/// Loaded and Unloaded call this in pairs; two attaches in a row would subscribe each
		/// handler twice.
		/// </summary>
		private void wireEvents(bool attach)
		{
			if (attach)
			{
				SmartMatchInfo.PropertyChanged += this.SmartMatchInfo_PropertyChanged;
				App.State.ServerManager.Redial.ServerDataChanged += redial_ServerDataChanged;
			}
			else
			{
				SmartMatchInfo.PropertyChanged -= this.SmartMatchInfo_PropertyChanged;
				App.State.ServerManager.Redial.ServerDataChanged -= redial_ServerDataChanged;
			}
		}

		public delegate void RedialServerChangedHandler(BelbeTia.Servers.ServerData serverData);

		/// <summary>
		/// Ignored until loaded. Matching is by prefix, so any property whose name starts with
		/// "DataSource" re-sorts and reselects, and any starting with "ProfileServers" refreshes
		/// the recents panel for the selected server.
		/// </summary>
		private void SmartMatchInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (!IsLoaded) return;

			if (e.PropertyName.StartsWith("DataSource"))
			{
				OnDataSourceUpdated();
			}
			if (e.PropertyName.StartsWith("ProfileServers"))
			{
				setRecentInfo(getSelectedItem());
			}
			if (e.PropertyName == "BuddiesPlayingList")
			{
				BuddiesPlayingList_CollectionChanged();
			}
		}

		// We can't restore the scroll position until the control has been loaded and bound.
		private void SmartMatchControl_LayoutUpdated(object sender, EventArgs e)
		{
			// Runs on layout passes after updateServerListSort resets callbackCount and unhooks
			// itself on the second. The bar is moved only when it is shown and off the saved
			// offset, read for LastSmartMatchTab, which DataSourceTab_selectionChanged keeps equal
			// to CurrentDataSource.
			callbackCount++;
			ScrollViewer svMain = (ScrollViewer)BelbeTia.Controls.WPF.WpfHelper.FindVisualByType(serverList, typeof(ScrollViewer));
			if (svMain != null)
			{
				if (svMain.ComputedVerticalScrollBarVisibility == Visibility.Visible && svMain.VerticalOffset != scrollOffset[(int)App.State.ProfileOptions.LastSmartMatchTab])
					svMain.ScrollToVerticalOffset(scrollOffset[(int)App.State.ProfileOptions.LastSmartMatchTab]);
			}
			if (callbackCount >= 2)
				this.LayoutUpdated -= SmartMatchControl_LayoutUpdated;
		}



		/// <summary>
		/// Refreshes the buddies list for the selected server; with nothing selected it is left as
		/// it is.
		/// </summary>
		private void BuddiesPlayingList_CollectionChanged()
		{
			ServerInfo serverInfo = getSelectedItem();
			if (serverInfo != null) updatePlayersOnServer(serverInfo.JoinIPAndPort);
		}

		/// <summary>
		/// Opens SmartMatch on the game a page is given, when it is a game the program knows.
		/// </summary>
		public void Initialize(Comrade.UI.WPF.Pages.SmartMatchPageOptions option, object game)
		{
			// Anything other than a Service leaves the current game as it is.
			if (game is BelbeTia.Services.Service)
				Service = (BelbeTia.Services.Service)game;
		}

		public void SaveSettings()
		{
			smartMatchInfo.SaveUserSettings();
		}

		/// <summary>
		/// Returns whether closing may go ahead. Settings are saved first on every path. With
		/// redials pending, redial is paused while the modal confirm is open and resumed before the
		/// answer is acted on; Yes clears every redial and returns true, any other answer returns
		/// false.
		/// </summary>
		public bool QueryClose()
		{
			SaveSettings();
			if (App.State.ServerManager.Redial.Count > 0)
			{
				App.State.ServerManager.Redial.PauseOn();
				global::Comrade.SmartMatch.SmartMatchConfirm confirm = new global::Comrade.SmartMatch.SmartMatchConfirm(
					"You have server's being redialed.  Do you want to stop all redials?",
					"Cancel Redials", System.Windows.Forms.MessageBoxButtons.YesNo);
				System.Windows.Forms.DialogResult result = confirm.ShowDialog();
				confirm.Dispose();
				App.State.ServerManager.Redial.PauseOff();
				// Closing goes ahead only with no redials or when the user stops them.
				if (result != System.Windows.Forms.DialogResult.Yes)
					return false;
				App.State.ServerManager.Redial.Clear();
			}
			return true;
		}

		/// <summary>
		/// Null when the list is not built yet, nothing is selected, or the selected item is not a
		/// ServerInfo.
		/// </summary>
		private ServerInfo getSelectedItem()
		{
			if (serverList != null && serverList.SelectedItem != null)
			{
				return serverList.SelectedItem as ServerInfo;
			}
			return null;
		}

		/// <summary>
		/// Re-sorts the list and selects the server remembered for the now current data source, or
		/// the first server when none is remembered or found.
		/// </summary>
		private void OnDataSourceUpdated()
		{
			updateServerListSort();
			selectByIP(lastServer[(int)smartMatchInfo.CurrentDataSource]);
			if (IsLoaded)
			{
				ScrollViewer scrollViewer = (ScrollViewer)WpfHelper.FindVisualByType(serverList, typeof(ScrollViewer));
			}
		}

		private void redial_ServerDataChanged(object sender, ServerData serverData)
		{
			// Joins once a redialed server has at least the profile's open-slot count: with a
			// setting of 2, a server with 2 open slots joins and one with 1 keeps redialing. The
			// server leaves redial before any dialog, so cancelling the notify dialog drops it
			// without joining.
			if (serverData.OpenSlots() >= App.State.ProfileOptions.RedialOpenSlotJoin)
			{
				App.State.ServerManager.Redial.Remove(serverData);
				ApplicationState.Instance.PlaySound("game_launch");
				if (App.State.ProfileOptions.RedialNotify == RedialNotifyValue)
				{
					// Reads Service.CommonName, so a game must be set while redial events arrive.
					global::Comrade.SmartMatch.RedialNotifyForm form = new global::Comrade.SmartMatch.RedialNotifyForm(Service.CommonName, serverData.ServerName);
					System.Windows.Forms.DialogResult result = form.ShowDialog();
					form.Dispose();
					if (result == System.Windows.Forms.DialogResult.Cancel)
					{
						return;
					}
				}
				// The server manager is reset before going to the server's location.
				App.State.ServerManager.Reset();
				ApplicationState.Instance.GoToLocation(serverData);
			}
		}

		private void serverList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// The old server's players are cleared first so they never show under the new
			// selection.
			if (playersListView != null)
				playersListView.Items.Clear();
			LastSelectedServerInfo = getSelectedItem();
		}
		#region Server Info Tabs
		/// <summary>
		/// Only the info tab saved in the profile is refreshed, and only after initialization; the
		/// rules tab has no case of its own and gets its data through the rules hash set below on
		/// every call.
		/// </summary>
		private void UpdateServerInfoTabs(ServerInfo serverInfo)
		{
			if (IsInitialized)
			{
				switch (App.State.ProfileOptions.ServerInfoTab)
				{
					case ServerInfoTab.Players:
						updatePlayersTab(serverInfo);
						break;
					case ServerInfoTab.Details:
						updateDetailsTab(serverInfo);
						setRecentInfo(serverInfo);
						break;
				}
			}
			if (serverInfo != null && serverInfo.ServerData != null)
			{
				TranslatedRulesList.RulesHash = serverInfo.ServerData.Rules;
			}
			else
				TranslatedRulesList.RulesHash = null;
		}

		private void lastSelectedServerInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Any property change on the selected server re-renders the tabs, whichever property
			// it was.
			if (!(sender is ServerInfo)) return;
			UpdateServerInfoTabs((ServerInfo)sender);
		}

		private void updateDetailsTab(ServerInfo serverInfo)
		{
			smartMatchInfo.ServerRuleHosts.ServerInfo = serverInfo;
		}

		/// <summary>
		/// Builds the players grid from the first player in server.Players, as the loop ends with
		/// break after one pass. Columns are a translated "player" column plus one per PlayerInfo
		/// entry whose value is not the player's name: a player "Ann" with entries name=Ann,
		/// score=10, ping=40 gets the columns player, PlayerInfo[score] and PlayerInfo[ping].
		/// </summary>
		private void updatePlayersTab(ServerInfo serverInfo)
		{
			if (serverInfo == null || serverInfo.ServerData == null) return;
			updatePlayersOnServer(serverInfo.JoinIPAndPort);
			ServerData server = serverInfo.ServerData;
			if (server.Players == null || server.Players.Count == 0)
			{
				playersListView.Items.Clear();
				return;
			}
			// Process the players....
			foreach (PlayerData player in server.Players)
			{
				if (player == null) return;

				GridView gridView = new GridView();
				gridView.AllowsColumnReorder = true;

				GridViewColumn column = new GridViewColumn();
				column.DisplayMemberBinding = new Binding("player");
				column.Header = Service.RuleTranslator.RuleDescription("-result", "player");
				gridView.Columns.Add(column);

				if (player.PlayerInfo == null) return;

				foreach (DictionaryEntry info in player.PlayerInfo)
				{
					if (info.Key == null || info.Value == null) continue;
					else
					{
						if (String.Compare(info.Value.ToString(), player.player) == 0)
						{
							// It's the player row.
							continue;
						}
						else {
							column = new GridViewColumn();
							column.DisplayMemberBinding = new Binding("PlayerInfo[" + info.Key.ToString() + "]");
							column.Header = Service.RuleTranslator.RuleDescription("-result", info.Key.ToString());
							gridView.Columns.Add(column);
						}
					}
				}

				// Remove players that were removed and update the sort
				List<PlayerData> removePlayers = new List<PlayerData>(server.Players.Count);
				// Removals are gathered first and applied after, since the item collection cannot
				// change while it is being enumerated.
				foreach (PlayerData existingPlayer in playersListView.Items)
				{
					if (!server.Players.Contains(existingPlayer))
						removePlayers.Add(existingPlayer);
				}

				// Add the new items
				foreach (PlayerData newPlayer in server.Players)
				{
					// New players are added only if absent, so rows already shown keep their place
					// until the sort.
					if (!playersListView.Items.Contains(newPlayer))
						playersListView.Items.Add(newPlayer);
				}

				// Actually remove the items
				foreach (PlayerData removal in removePlayers)
				{
					playersListView.Items.Remove(removal);
				}

				playersListView.View = gridView;
				// The first column's binding path is the default sort key until a header is clicked.
				if (currentPlayersHeader == null) currentPlayersHeader = ((Binding)gridView.Columns[0].DisplayMemberBinding).Path.Path;
				// The stored key and direction are applied again after the rows change.
				sort(playersListView, currentPlayersHeader, playersSortDirection);
				break;
			}
		}

		/// <summary>
		/// Syncs the buddies list to the buddies whose location address equals joinIPAndPort:
		/// buddies elsewhere or with no location are removed in a second pass, and matching ones
		/// not yet shown are added, so a buddy is never listed twice.
		/// </summary>
		private void updatePlayersOnServer(string joinIPAndPort)
		{
			List<Buddy> removeBuddies = new List<Buddy>(smartMatchInfo.BuddiesPlayingList.Count);
			foreach (Buddy existingBuddy in buddiesListView.Items)
			{
				if (existingBuddy.Location == null || existingBuddy.Location.Address != joinIPAndPort)
					removeBuddies.Add(existingBuddy);
			}
			foreach (Buddy removal in removeBuddies)
			{
				buddiesListView.Items.Remove(removal);
			}
			foreach (Buddy buddy in smartMatchInfo.BuddiesPlayingList)
			{
				if (buddy.Location != null && buddy.Location.Address == joinIPAndPort &&
					!buddiesListView.Items.Contains(buddy))
					buddiesListView.Items.Add(buddy);
			}
		}

		private void setRecentInfo(ServerInfo serverInfo)
		{
			// The recents panel is hidden with no server or a server that is not a recent; for a
			// recent with no record it is shown with its earlier text.
			if (serverInfo == null || !serverInfo.IsRecent)
			{
				recentsInfoGrid.Visibility = Visibility.Collapsed;
			}
			else
			{
				recentsInfoGrid.Visibility = Visibility.Visible;
				ServerRecord recent = serverInfo.Recent;
				if (recent == null) return;
				// LastPlayed is treated as UTC: its date is compared with today's UTC date, and
				// otherwise shown converted to local time.
				dateTextBlock.Text = (recent.LastPlayed.Date == DateTime.UtcNow.Date ? "Today" : recent.LastPlayed.ToLocalTime().ToShortDateString());
				timesPlayedTextBlock.Text = recent.PlayCount.ToString();
				// Fields are not padded: 1 day, 2 h, 3 min, 4 s shows as "1 days 2:3:4".
				playTimeTextBlock.Text = String.Format("{0} days {1}:{2}:{3}",
					recent.TotalPlayTime.Days, recent.TotalPlayTime.Hours, recent.TotalPlayTime.Minutes, recent.TotalPlayTime.Seconds);
			}
		}
		#endregion

		/// <summary>
		/// Complement of FilterFlagRules: CheckBoxHost items go only to the flag list, everything
		/// else only here.
		/// </summary>
		private void FilterGeneralRules(object sender, FilterEventArgs e)
		{
			if (e.Item is CheckBoxHost)
			{
				e.Accepted = false;
			}
			else
			{
				e.Accepted = true;
			}
		}

		private void FilterFlagRules(object sender, FilterEventArgs e)
		{
			if (e.Item is CheckBoxHost)
			{
				e.Accepted = true;
			}
			else
			{
				e.Accepted = false;
			}
		}

		private void search_Click(object sender, EventArgs e)
		{
			// With no SmartMatch game there is nothing to search.
			if (Service == null) return;
			// The metric records the service's scope before the search runs.
			string searchType = smartMatchInfo.IsDefaultSearch ? "default" : "custom";
			BelbeTia.Core.Diagnostics.Metrics.TrackAction(this.GetType().ToString(), "comrade://FindServer",
				new string[] { "ServiceID", Service.Scope });
			smartMatchInfo.Search();
		}

		private void cancelRedials_Click(object sender, EventArgs e)
		{
			App.State.ServerManager.Redial.Clear();
		}

		#region Server Details Tab GridView Header Clicked Handler
		/// <summary>
		/// Executes the click event for the rules list view.
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">e</param>
		private void RulesGridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
		{
			GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
			updateSort(sender, headerClicked, ref currentRulesHeader, ref rulesSortDirection);
		}

		/// <summary>
		/// Executes the click event for the players list view.
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">e</param>
		private void PlayersGridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
		{
			GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
			updateSort(sender, headerClicked, ref currentPlayersHeader, ref playersSortDirection);
		}

		private string currentPlayersHeader = null;
		private ListSortDirection playersSortDirection = ListSortDirection.Ascending;

		private string currentRulesHeader = null;
		private ListSortDirection rulesSortDirection = ListSortDirection.Ascending;

		/// <summary>
		/// Padding headers are ignored. The key is the column's binding path, or its header text
		/// when unbound. A new key starts ascending and the same key flips direction, so clicking
		/// an unsorted column twice gives ascending then descending. State is passed by ref so each
		/// list keeps its own.
		/// </summary>
		private void updateSort(object sender, GridViewColumnHeader headerClicked, ref string currentHeader, ref ListSortDirection sortDirection)
		{
			if (headerClicked != null)
			{
				if (headerClicked.Role != GridViewColumnHeaderRole.Padding)
				{
					// If it's bound, get the "Path"
					string sortBy = headerClicked.Column.DisplayMemberBinding is Binding
						? ((Binding)headerClicked.Column.DisplayMemberBinding).Path.Path
						: (string)headerClicked.Column.Header;
					if (sortBy != currentHeader)
					{
						sortDirection = ListSortDirection.Ascending;
					}
					else
					{
						if (sortDirection == ListSortDirection.Ascending)
							sortDirection = ListSortDirection.Descending;
						else
							sortDirection = ListSortDirection.Ascending;
					}
					// Kept as the sort key, which a refresh of the list sorts by again.
					currentHeader = sortBy;
					ListView listView = sender as ListView;
					if (listView == null) return;

					sort(listView, sortBy, sortDirection);
				}
			}
		}

		/// <summary>
		/// An empty or unsortable list is left as it is, so a key set while empty applies only when
		/// a later call sorts again, as updatePlayersTab does after filling rows.
		/// </summary>
		private void sort(ListView lv, string sortBy, ListSortDirection direction)
		{
			if (lv == null)
				return;

			if (lv.Items.Count == 0 || !lv.Items.CanSort)
				return;

			// Deferring the refresh makes the clear and add cost one re-sort instead of two.
			using (lv.Items.DeferRefresh())
			{
				SortDescription sd = new SortDescription(sortBy, direction);
				lv.Items.SortDescriptions.Clear();
				lv.Items.SortDescriptions.Add(sd);
			}
		}
		#endregion

		/// <summary>
		/// Updates the sort settings on the server list.
		/// </summary>
		private void updateServerListSort()
		{
			// Recents sort by LastPlayedSort and every other tab by PingSort, chosen from
			// LastSmartMatchTab. The remembered server is then reselected, and the LayoutUpdated
			// handler is removed and added again with the count reset, keeping one subscription
			// while the scroll offset is restored on the next layout passes.
			if (serverList == null)
				return;

			ListCollectionView collectionView = CollectionViewSource.GetDefaultView(serverList.ItemsSource) as ListCollectionView;
			if (collectionView == null) return;

			if (collectionView.CanSort)
			{
				switch (App.State.ProfileOptions.LastSmartMatchTab)
				{
					case SmartMatchTab.Recents:
						collectionView.CustomSort = new LastPlayedSort();
						break;
					default:
						collectionView.CustomSort = new PingSort();
						break;
				}
				collectionView.Refresh();
			}
			selectByIP(lastServer[(int)smartMatchInfo.CurrentDataSource]);
			this.LayoutUpdated -= SmartMatchControl_LayoutUpdated;
			this.LayoutUpdated += SmartMatchControl_LayoutUpdated;
			callbackCount = 0;
		}

		/// <summary>
		/// Matches on the join address and sets LastSelectedServerInfo directly, besides the
		/// selection change, so the info tabs follow at once; a null, empty or unmatched address
		/// falls back to index 0.
		/// </summary>
		private void selectByIP(string ip)
		{
			if (!String.IsNullOrEmpty(ip))
			{
				for (int i = 0; i < serverList.Items.Count; i++)
				{
					if (ip.Equals(((ServerInfo)serverList.Items[i]).JoinIPAndPort))
					{
						serverList.SelectedIndex = i;
						LastSelectedServerInfo = serverList.SelectedItem as ServerInfo;
						return;
					}
				}
			}
			// Otherwise, default to 0.
			serverList.SelectedIndex = 0;
		}

		/// <summary>
		/// Usable without an instance: records a join metric, then shows the modal full-server form
		/// for the service and address with redial paused, resuming redial once it closes.
		/// </summary>
		public static void JoinServer(BelbeTia.Services.Service service, string joinIPAndPort)
		{
			BelbeTia.Core.Diagnostics.Metrics.TrackAction(@"SmartMatchControl", @"comrade://JoinServer",
				new string[] { "ServiceID", service.Scope });

			App.State.ServerManager.Redial.PauseOn();
			global::Comrade.SmartMatch.ServerFullForm form = new global::Comrade.SmartMatch.ServerFullForm(service, joinIPAndPort);
			System.Windows.Forms.DialogResult result = form.ShowDialog();
			App.State.ServerManager.Redial.PauseOff();
			form.Dispose();
		}

		#region Search Commands
		/// <summary>
		/// Restores the default search and saves the settings.
		/// </summary>
		private void RestoreDefaultSearch()
		{
			// Settings are saved straight after, so the defaults survive a close.
			smartMatchInfo.RestoreDefaultSearch();
			SaveSettings();
		}
		#endregion


		private void DataSourceTab_selectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			// CurrentDataSource still names the outgoing tab here, so its scroll offset and
			// selected address are stored under it before the switch.
			if (!IsLoaded) return;
			if (IsLoaded)
			{
				ScrollViewer scrollViewer = (ScrollViewer)WpfHelper.FindVisualByType(serverList, typeof(ScrollViewer));
				if (scrollViewer != null)
					scrollOffset[(int)smartMatchInfo.CurrentDataSource] = scrollViewer.VerticalOffset;
				if (serverList.SelectedItem != null)
					lastServer[(int)smartMatchInfo.CurrentDataSource] = ((ServerInfo)serverList.SelectedItem).JoinIPAndPort;
			}
			// The list's index is cast straight to SmartMatchTab, so the list's order must follow
			// the enum's values.
			App.State.ProfileOptions.LastSmartMatchTab = (SmartMatchTab)dataSourceList.SelectedIndex;
			smartMatchInfo.CurrentDataSource = App.State.ProfileOptions.LastSmartMatchTab;
			// The first selection change is not logged as a tab view; every later one with a game is.
			if (tabSet && Service != null)
			{
				// Every view after the first, with a game selected, is logged with the tab name
				// and service scope.
				BelbeTia.Core.Diagnostics.Metrics.TrackAction(this.GetType().ToString(), string.Format("comrade://ShowSmartMatch?tab={0}", App.State.ProfileOptions.LastSmartMatchTab.ToString()),
					new string[] { "ServiceID", Service.Scope });
			}
			tabSet = true;
		}

		private void tab_selectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			// SelectionChanged bubbles up from selectors inside the tabs, so only events raised by
			// the TabControl or a TabItem count.
			if (!(e.OriginalSource is TabControl) && !(e.OriginalSource is TabItem)) return;
			// By tab, as the tabs (Details, Players, Rules) are not in the enum's order.
			App.State.ProfileOptions.ServerInfoTab = tabControl.SelectedItem == detailsTab ? ServerInfoTab.Details
				: tabControl.SelectedItem == playersTab ? ServerInfoTab.Players : ServerInfoTab.Rules;
			UpdateServerInfoTabs(getSelectedItem());
		}

		#region Refresh button
		private void refresh_Click(object sender, RoutedEventArgs e)
		{
			// Refresh all the servers that are visible...
			for (int i = 0; i < serverList.Items.Count; i++)
			{
				// Only rows with a generated container that is hit-test visible are queried; rows
				// without a container are skipped.
				ListBoxItem item = serverList.ItemContainerGenerator.ContainerFromIndex(i) as ListBoxItem;
				if (item != null && item.IsHitTestVisible)
				{
					ServerInfo serverInfo = item.Content as ServerInfo;
					if (serverInfo == null) return;
					serverInfo.Query(true);
				}
			}
		}

		/// <summary>
		/// Filter function for only the general rules (not a bool host) to implement the filter/search functionality the lists.
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">e</param>
		private void filterGeneral(object sender, FilterEventArgs e)
		{
			// Only visible rule hosts that are not bool hosts pass; filterBool takes the visible
			// bool hosts, so each visible host lands in exactly one list.
			e.Accepted = !(e.Item is ServerRuleBoolHost) && ((ServerRuleHost)e.Item).IsVisible;
		}

		/// <summary>
		/// Filter function for only the bool rules (not a general host) to implement the filter/search functionality the lists.
		/// </summary>
		/// <param name="sender">sender</param>
		/// <param name="e">e</param>
		private void filterBool(object sender, FilterEventArgs e)
		{
			e.Accepted = (e.Item is ServerRuleBoolHost) && ((ServerRuleHost)e.Item).IsVisible;
		}
		#endregion


		private void gameList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (gameList.SelectedItem != null)
			{
				// The chosen game becomes the Service and its ID is stored in the profile.
				Service = ((ServiceItem)gameList.SelectedItem).Service;
				App.State.ProfileOptions.LastSmartMatchServiceID = Service.ID;
			}
			else if (IsLoaded || (App.State.ProfileOptions != null && App.State.ProfileOptions.LastSmartMatchServiceID <= 0))
				gameList.SelectedIndex = 0;
		}

		/// <summary>
		/// Selects the game ProfileOptions.LastSmartMatchServiceID names (HomeWindow.ShowSmartMatch
		/// writes it), else the first; the selected game is the page's Service.
		/// </summary>
		private void selectSmartMatchGame()
		{
			// Every item is checked, so if several share the saved ID the last one wins; with no
			// match the first game is taken.
			foreach (ServiceItem item in gameList.Items)
			{
				if (item.Service.ID == App.State.ProfileOptions.LastSmartMatchServiceID)
					gameList.SelectedItem = item;
			}
			if (gameList.SelectedIndex < 0)
				gameList.SelectedIndex = 0;
			if (gameList.SelectedItem != null)
				Service = ((ServiceItem)gameList.SelectedItem).Service;
		}

		/// <summary>
		/// Subscribed only while loaded; a profile change of the saved game ID reselects the game.
		/// </summary>
		private void ProfileOptions_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "LastSmartMatchServiceID")
				selectSmartMatchGame();
		}

		private void filterSmartMatchGames(object sender, FilterEventArgs e)
		{
			ServiceItem serviceItem = e.Item as ServiceItem;
			// Items that are not a ServiceItem are hidden, as are games that cannot use
			// SmartMatch.
			if (serviceItem != null) e.Accepted = serviceItem.Service.IsSmartMatchCapable;
			else e.Accepted = false;
		}
	}
}
