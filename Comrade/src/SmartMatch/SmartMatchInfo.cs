/*
 * Backs a server-matching page for one selected game service. It builds rule hosts from layered
 * query XML files, runs server queries through the application's server manager, and exposes the
 * server list for the chosen tab. Setting Service is the entry point: it tears down the previous
 * service, hooks favorites, recents, redial and buddy change events, loads filters, and builds the
 * list for the current tab. On the Match tab the first visit runs a rule pre-query; when it
 * completes, it fills combo hosts with values and then starts Search, which streams matches into a
 * list reused across searches. The pre-query and the search share the queryResult field, and
 * preQueryActive records which update handler is attached to it.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using BelbeTia.Core;
using BelbeTia.Presence;
using BelbeTia.Services;
using BelbeTia.Servers;
using BelbeTia.Core.Diagnostics;

namespace Comrade.SmartMatch
{
	public class SmartMatchInfo : INotifyPropertyChanged, IWeakEventListener
	{
		#region Fields

		/// <summary>
		/// Rule name of the player-count host, looked up with FindHost to adjust its ranges.
		/// </summary>
		private const string PlayerCount = "playercount";
		private PropertyChangedEventHandler propertyChanged;
		private string hostOrIP = string.Empty;
		private SmartMatchTab dataSource;
		/// <summary>
		/// True until a pre-query completes for the current service; CleanUp sets it back, so each
		/// newly set service gets one pre-query on the Match tab.
		/// </summary>
		private bool needToRunPreQuery = true;
		private Service service;
		private string statusText;
		private bool isSearching;
		private double searchProgress;
		private RuleTranslator translator;
		private ObservableCollection<GameRuleHost> ruleHosts;
		private ServerRuleHosts serverRuleHosts;
		private ServerInfoList serverInfoList;
		/// <summary>
		/// List that search results are written into; it lives for the whole object and is what the
		/// Match tab shows, unlike the favorites, recents, redial and buddies lists, which are
		/// rebuilt on each switch.
		/// </summary>
		private ServerInfoList searchServerInfoList;
		private BuddiesPlayingList buddiesPlayingList;
		/// <summary>
		/// Filter string of the last rules-only search, stored as the service's LastQueryString
		/// when a search finds servers; the ignore-rules and host searches leave it unchanged.
		/// </summary>
		private string lastQuery = string.Empty;
		private bool ignoreAllRules = false;
		/// <summary>
		/// Caps how many result rows a finished search adds; with 5 and 12 matches, only the first
		/// 5 are read.
		/// </summary>
		private int maxServers = 5;
		private bool isDefaultSearch = true;
		/// <summary>
		/// Tells which handler is on queryResult: true for rulePreQuery_Update, false for
		/// queryResult_Update.
		/// </summary>
		private bool preQueryActive = false;
		private QueryResult queryResult;

		private ProfileServers _profileServers;
		private string[] duplicateKeys = { "maxplayers", "numplayers", "_ranking" };

		#endregion

		#region Constructors

		public SmartMatchInfo()
		{
			// Starts on the tab last used in the profile options when application state exists,
			// otherwise on Match. ServerInfoList stays null until a Service is set.
			dataSource = ApplicationState.Instance != null ? ApplicationState.Instance.ProfileOptions.LastSmartMatchTab : SmartMatchTab.Match;
			ruleHosts = new ObservableCollection<GameRuleHost>();
			this.searchServerInfoList = new ServerInfoList();
			this.buddiesPlayingList = new BuddiesPlayingList();
		}

		#endregion Constructors

		#region Events

		#region IPropertyChanged

		public event PropertyChangedEventHandler PropertyChanged
		{
			// Synchronized instance accessors lock on this object, so adding and removing handlers
			// from different threads do not interleave.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { propertyChanged += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { propertyChanged -= value; }
		}

		#endregion // IPropertyChanged

		#endregion // Events

		#region Public Methods

		#region setters/getters and OnUpdated

		public SmartMatchTab CurrentDataSource
		{
			get { return dataSource; }
			set
			{
				// A null current list means no list was ever built, so setting the same tab again
				// still rebuilds it.
				ServerInfoList currentServerInfoList = this.ServerInfoList;

				if (dataSource == value && currentServerInfoList != null)
					return;

				dataSource = value;
				OnCurrentDataSourceChanged();
				OnUpdated("DataSource");
			}
		}

		public bool IsDefaultSearch
		{
			get
			{
				return isDefaultSearch;
			}
			set
			{
				if (isDefaultSearch == value)
					return;

				isDefaultSearch = value;
				OnUpdated("IsDefaultSearch");
			}
		}

		public int MaxServers
		{
			get{return maxServers;}
			set{maxServers = value;}
		}

		private void OnCurrentDataSourceChanged()
		{
			// Without a service nothing is built and ServerInfoList keeps its old value; the
			// Service setter calls this method again once a service arrives.
			if (Service == null)
				return;

			ServerInfoList currentServerInfoList;

			switch (dataSource)
			{
				case SmartMatchTab.Favorites:
					currentServerInfoList = createFavoritesList();
					break;
				case SmartMatchTab.Recents:
					currentServerInfoList = createRecentsList();
					break;
				case SmartMatchTab.Redial:
					currentServerInfoList = createRedialsList();
					break;
				case SmartMatchTab.Buddies:
					currentServerInfoList = createBuddiesList();
					break;
				default:
				case SmartMatchTab.Match:
					// The Match tab reuses the search list, first refreshing each row's favorite,
					// recent and redial flags, which may have changed while another tab was shown.
					currentServerInfoList = this.searchServerInfoList;
					updateInfo(currentServerInfoList);
					// Only starts a query on the first Match visit per service; later visits show
					// the existing results.
					startRulePreQuery();
					break;
			}

			// Favorites and Recents give null when no ProfileServers was loaded, which leaves the
			// list null.
			this.ServerInfoList = currentServerInfoList;
		}

		public ObservableCollection<GameRuleHost> RuleHosts
		{
			get { return ruleHosts; }
		}

		public ArrayList RuleDescriptions
		{
			get { return getRulesList(); }
		}

		public ServerRuleHosts ServerRuleHosts
		{
			get
			{
				// Built on first use, with descriptions taken from the current hosts; the Service
				// setter refreshes them after new filters load.
				if (serverRuleHosts == null)
				{
					serverRuleHosts = new ServerRuleHosts();
					serverRuleHosts.RuleDescriptions = getRulesList();
				}

				return serverRuleHosts;
			}
		}

		public string HostOrIP
		{
			get { return hostOrIP; }
			set
			{
				if (hostOrIP == value)
					return;

				hostOrIP = value;
				OnUpdated("HostOrIP");
			}
		}

		public bool IgnoreAllRules
		{
			get { return ignoreAllRules; }
			set
			{
				if (ignoreAllRules == value)
					return;

				ignoreAllRules = value;
				OnUpdated("IgnoreAllRules");
			}
		}

		public bool IsSearching
		{
			get { return isSearching; }
		}

		public double SearchProgress
		{
			get { return searchProgress; }
		}

		/// <summary>
		/// A negative value means the search ended: IsSearching goes false and progress is stored
		/// as 0. Any other value marks a search as running. IsSearching is raised only when it
		/// flips, SearchProgress every time.
		/// </summary>
		private void setSearchProgress(double value)
		{
			bool wasSearching = this.isSearching;

			if (value < 0)
			{
				this.isSearching = false;
				value = 0;
			}
			else
			{
				this.isSearching = true;
			}

			this.searchProgress = value;

			if (wasSearching != this.isSearching)
			{
				OnUpdated("IsSearching");
			}

			OnUpdated("SearchProgress");
		}

		public string StatusText
		{
			get { return this.statusText; }
			set
			{
				this.statusText = value;
				this.OnUpdated("StatusText");
			}
		}

		public BuddiesPlayingList BuddiesPlayingList
		{
			get { return this.buddiesPlayingList; }
		}

		public ServerInfoList ServerInfoList
		{
			get { return serverInfoList; }
			set
			{
				if (serverInfoList == value)
					return;

				serverInfoList = value;
				// ServerRuleHosts is raised too, so bindings that read it alongside the list are
				// refreshed.
				OnUpdated("ServerRuleHosts");
				OnUpdated("ServerInfoList");
			}
		}

		public Service Service
		{
			get { return service; }
			set
			{
				if (service == value)
					return;

				// Setting Service to null tears down the old service's events and search and clears
				// the field, so setting the same service again builds the page anew.
				CleanUp();
				service = value;
				if (value == null)
					return;

				// The translator must be set before initFilters, because LoadRules builds new
				// hosts with it.
				translator = service.RuleTranslator;
				// Events are wired before the list is built, since wiring loads _profileServers,
				// which the favorite, recent and redial lists read.
				wireEvents(true);
				initFilters();
				this.buddiesPlayingList.Service = service;
				this.ServerRuleHosts.RuleDescriptions = getRulesList();
				OnCurrentDataSourceChanged();
			}
		}

		public ProfileServers ProfileServers
		{
			get
			{
				return this._profileServers;
			}
		}
		#endregion

		public void CleanUp()
		{
			if (service == null)
				return;

			// Cancels before unwiring so no query update arrives for a service being torn down.
			cancelSearch();
			wireEvents(false);
			ruleHosts.Clear();
			// Lets the next Match visit run a pre-query again for whichever service comes next.
			needToRunPreQuery = true;
			lastQuery = null;
			queryResult = null;
			setSearchProgress(-1);
			this.ServerInfoList.Clear();  //used to clean/unwireevents from existing observables when switching between games
		}

		public void RestoreDefaultSearch()
		{
			if (service == null)
				return;
			// Each host goes back to its default value; the default filter string is then stored
			// as the last query, and the defaults are written to the user's query file.
			foreach (GameRuleHost ruleHost in ruleHosts)
			{
				ruleHost.SetToDefault();
			}

			App.ProfileOptions.ServiceOptions[service].LastQueryString = buildQuery().ToString();
			IsDefaultSearch = true;
			SaveUserSettings();
		}

		#endregion

		#region Private Methods

		void buddy_LocationChanged(object sender, EventArgs e)
		{
			// Only the Buddies tab shows buddy locations, but the raw buddies list is reported in
			// every case.
			if (CurrentDataSource == SmartMatchTab.Buddies)
				this.ServerInfoList = createBuddiesList();
			OnUpdated("BuddiesPlayingList");
		}

		private void wireEvents(bool attach)
		{
			if (service == null)
				return;

			if (attach)
			{
				service.FileChanged += Service_FileChanged;
				// Fetches the favorites and recents store for this service; detaching saves it
				// back.
				_profileServers = ProfileServers.Get(service);
				OnUpdated("ProfileServers");
				// Plain handlers: Mono, where the program's logic also runs, has no weak event managers.
				_profileServers.Favorites.CollectionChanged += favorites_CollectionChanged;
				_profileServers.Recents.CollectionChanged += recents_CollectionChanged;
				App.ServerManager.Redial.CollectionChanged += redials_CollectionChanged;
				this.BuddiesPlayingList.CollectionChanged += buddy_LocationChanged;
				this.BuddiesPlayingList.WireEvents(true);
			}
			else
			{
				service.FileChanged -= Service_FileChanged;
				if (_profileServers != null)
				{
					_profileServers.Favorites.CollectionChanged -= favorites_CollectionChanged;
					_profileServers.Recents.CollectionChanged -= recents_CollectionChanged;
					_profileServers.Save();
				}
				App.ServerManager.Redial.CollectionChanged -= redials_CollectionChanged;
				this.BuddiesPlayingList.CollectionChanged -= buddy_LocationChanged;
				this.BuddiesPlayingList.WireEvents(false);
			}
		}

		/// <summary>
		/// For example, when smart match pack is installed
		/// </summary>
		private void Service_FileChanged(object sender, ServiceFileChangedEventArgs e)
		{
			// Only a change to the per-game query file matters here. It reloads every filter from
			// scratch and recomputes the default flag.
			if (!e.FileName.EndsWith("server.query.xml", StringComparison.InvariantCultureIgnoreCase))
				return;

			initFilters();
			compareRules();
		}

		/// <summary>
		/// An empty host list also counts as default.
		/// </summary>
		private void compareRules()
		{
			// Determines if the rules are default settings
			bool isDefault = true;

			foreach (GameRuleHost host in ruleHosts)
			{
				if (host.IsDefaultValue == false)
				{
					isDefault = false;
					break;
				}
			}

			IsDefaultSearch = isDefault;
		}

		/// <summary>
		/// Fallback paths under the program folder: GameProfile gives
		/// UserData\Services\&lt;UniqueName&gt;\server.query.xml, Comrade gives
		/// UserData\Services\_comrade\server.query.xml. UserProfile gives &lt;Scope&gt;.query.xml
		/// in the connected profile's data folder, the same file SaveUserSettings writes.
		/// </summary>
		private string getQueryFilePath(GameRule.RuleOrigin ruleOrigin)
		{
			string filePath;
			switch (ruleOrigin)
			{
				case GameRule.RuleOrigin.GameProfile:
					filePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
					filePath = Path.Combine(filePath, "UserData\\Services");
					filePath = Path.Combine(filePath, service.UniqueName);
					filePath = Path.Combine(filePath, "server.query.xml");
					break;
				case GameRule.RuleOrigin.UserProfile:
					filePath = ApplicationState.Instance.Connection.ConnectedProfile.DataRoot;
					filePath = Path.Combine(filePath, service.Scope + ".query.xml");
					break;
				case GameRule.RuleOrigin.Comrade:
				default:
					filePath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
					filePath = Path.Combine(filePath, "UserData\\Services");
					filePath = Path.Combine(filePath, "_comrade");
					filePath = Path.Combine(filePath, "server.query.xml");
					break;
			}
			return filePath;
		}

		/// <summary>
		/// Layers load in order, later ones overriding earlier ones: shared rules, then the game's
		/// rules, then the user's saved values. The user layer only changes existing hosts.
		/// </summary>
		private void initFilters()
		{
			initDefaultFilters();
			initUserFilters();
			compareRules();
		}

		private void initDefaultFilters()
		{
			Service comradeService;
			string filePath = null;

			// Starts from an empty host list; every later layer builds on what the shared layer
			// adds.
			if (ruleHosts != null)
				ruleHosts.Clear();

			comradeService = ApplicationState.Instance.ServiceManager.GetFromScope("_comrade");
			if (comradeService != null)
				filePath = comradeService.GetFilePath("server.query.xml");

			// Tries the shared rules file supplied by the _comrade service first, then the copy
			// under the program folder.
			if (!LoadRules(filePath, GameRule.RuleOrigin.Comrade))
			{
				filePath = getQueryFilePath(GameRule.RuleOrigin.Comrade);
				LoadRules(filePath, GameRule.RuleOrigin.Comrade);
			}

			// Reset Max Players if wrong settings
			PlayerCountHost host = (PlayerCountHost)FindHost(PlayerCount);
			if (host != null)
			{
				// A service reporting 0 players gets a range of 300 with the file defaults kept.
				// Otherwise the range, selection and default all become that count: 32 gives range
				// 32 and default "32".
				if (service.MaxPlayers == 0)
					host.MaxPlayers.MaxRange = 300;
				else
				{
					host.MaxPlayers.MaxRange = service.MaxPlayers;
					host.MaxPlayers.GameRule.SelectedValue = service.MaxPlayers.ToString();
					host.MaxPlayers.DefaultValue = service.MaxPlayers.ToString();
				}
			}

			// Game rules load after the player-count adjustment, so a game file can still merge
			// over or remove the playercount host.
			filePath = service.GetFilePath("server.query.xml");
			if (!LoadRules(filePath, GameRule.RuleOrigin.GameProfile))
			{
				filePath = getQueryFilePath(GameRule.RuleOrigin.GameProfile);
				LoadRules(filePath, GameRule.RuleOrigin.GameProfile);
			}
		}

		private void initUserFilters()
		{
			string filename = getQueryFilePath(GameRule.RuleOrigin.UserProfile);
			LoadRules(filename, GameRule.RuleOrigin.UserProfile);
		}

		protected virtual void OnUpdated(string property)
		{
			if (propertyChanged == null)
				return;

			propertyChanged(this, new PropertyChangedEventArgs(property));
		}

		/// <summary>
		/// Returns false when the name is empty, the file is missing, deserializing fails, the
		/// array is empty, or processing a rule throws. Hosts changed before a throwing rule keep
		/// their changes.
		/// </summary>
		public bool LoadRules(string filename, GameRule.RuleOrigin ruleOrigin)
		{
			if (String.IsNullOrEmpty(filename) || !File.Exists(filename))
				return false;

			GameRule[] rules;

			try
			{
				rules = Serializer.XmlDeserialize(filename, typeof(GameRule[])) as GameRule[];
			}
			catch (Exception)
			{
				return false;
			}

			if (rules == null || rules.Length <= 0)
				return false;

			try
			{
				foreach (GameRule rule in rules)
				{
					if (String.IsNullOrEmpty(rule.Name))
						continue;

					// Origin is stamped on the rule and its children so hosts merged from it know
					// which layer the data came from.
					rule.Origin = ruleOrigin;
					if (rule.Children != null)
					{
						foreach (GameRule childRule in rule.Children)
						{
							childRule.Origin = ruleOrigin;
						}
					}

					// removed if we have a "-" before the key name
					if (rule.Name.StartsWith("-"))
					{
						// A name such as "-playercount" removes the host named "playercount" and
						// adds nothing.
						string key = rule.Name.Substring(1);
						removeHost(key);
						continue;
					}

					// Merge rule
					GameRuleHost host = FindHost(rule.Name);
					if (host != null)
					{
						// An existing host with the same name takes the new layer's data, so later
						// files override earlier ones.
						host.MergeRuleData(rule);
						continue;
					}

					// We don't want the user saves any rules at this level, since they have to do so under (Game) Search menu settings
					if (rule.Origin == GameRule.RuleOrigin.UserProfile)
						continue;

					// We need to add a new host; a rule whose control has no host is skipped.
					host = CreateGameRuleHost(rule, translator);
					if (host == null)
						continue;
					addHost(host);
					// New hosts report value changes so IsDefaultSearch tracks edits without a
					// full rescan.
					host.IsDefaultValueChanged += host_IsDefaultValueChanged;
				}
			}
			catch (Exception ex)
			{
				Log.Error("SmartMatch Loading rules: " + ex.Message);
				return false;
			}

			return true;
		}

		#region SaveUserSettings

		/// <summary>
		/// A host leaving its default clears the flag at once, but one returning to default needs
		/// every host checked, since others may still differ.
		/// </summary>
		private void host_IsDefaultValueChanged(object sender, EventArgs e)
		{
			GameRuleHost host = (GameRuleHost)sender;

			if (!host.IsDefaultValue)
			{
				IsDefaultSearch = false;
				return;
			}

			compareRules();
		}

		public void SaveUserSettings()
		{
			if (service == null || ruleHosts == null || ruleHosts.Count == 0) //Do not save while loading SmartMatch
				return;

			// Every host's rule, with its current values, is written. initUserFilters reads this
			// file back and merges those values on the next load.
			GameRule[] rules = new GameRule[ruleHosts.Count];

			for (int i = 0; i < ruleHosts.Count; i++)
			{
				rules[i] = ruleHosts[i].GameRule;
			}

			try
			{
				string filePath = App.Connection.ConnectedProfile.DataRoot;
				filePath = Path.Combine(filePath, service.Scope + ".query.xml");
				Serializer.XmlSerialize(filePath, rules);
			}
			catch (Exception ex)
			{
				// A failed save is logged and not rethrown, so callers carry on.
				Log.Error("Could not save user SmartMatch settings", ex);
			}
		}

		#endregion

		#region ruleHosts operations

		/// <summary>
		/// Exact, case-sensitive name match; returns the first match, or null.
		/// </summary>
		public GameRuleHost FindHost(string keyname)
		{
			foreach (GameRuleHost host in ruleHosts)
			{
				if (host.GameRule.Name == keyname)
					return host;
			}
			
			return null;
		}

		public static GameRuleHost CreateGameRuleHost(GameRule rule, RuleTranslator translator)
		{
			GameRuleHost host = null;
			// TextBox rules and unlisted control types give no host, so the method returns null.
			// LoadRules then skips the rule.
			switch (rule.Control)
			{
				case GameRule.ControlType.CheckBox:
					host = new CheckBoxHost(rule, translator);
					break;
				case GameRule.ControlType.TriState:
					host = new TriStateHost(rule, translator);
					break;
				case GameRule.ControlType.ListBox:
				case GameRule.ControlType.ComboBox:
					// List box and combo box rules both become a ComboBoxHost.
					host = new ComboBoxHost(rule, translator);
					break;
				case GameRule.ControlType.MyCountry:
					host = new MyCountryHost(rule, translator);
					break;
				case GameRule.ControlType.Numeric:
					host = new NumericHost(rule, translator);
					break;
				case GameRule.ControlType.PlayerCount:
					host = new PlayerCountHost(rule, translator);
					break;
				case GameRule.ControlType.TextBox:
					break;
			}

			if (host == null)
				return null;

			// The new host also merges its own rule, the same step used when later layers update
			// an existing host.
			host.MergeRuleData(rule);
			return host;
		}

		private void addHost(GameRuleHost host)
		{
			// Boolean hosts are appended with Add; others are inserted at index Count, which also
			// places them last.
			if (host.DataType == typeof(bool))
				ruleHosts.Add(host);
			else
				ruleHosts.Insert(ruleHosts.Count, host);
		}
		
		private void removeHost(string keyName)
		{
			foreach (GameRuleHost host in ruleHosts)
			{
				if (host.GameRule.Name == keyName)
				{
					// The loop stops right after removing, since changing the collection while
					// enumerating it would throw; only the first match is removed.
					ruleHosts.Remove(host);
					break;
				}
			}
		}

		#endregion

		#region Search

		private void startRulePreQuery()
		{
			if (!needToRunPreQuery || dataSource != SmartMatchTab.Match || Service == null)
				return;

			preQueryActive = true;

			ArrayList rules = getRulesList();

			// Sends the current rule descriptions with no host and no filter. The final true
			// argument sets it apart from Search, which passes false.
			queryResult = ApplicationState.Instance.ServerManager.ServerQuery(service, rules, null, null, null, true);
			if(queryResult != null)
				queryResult.Update += rulePreQuery_Update;
		}

		private void rulePreQuery_Update(object sender, QueryState oldState, int percentDone)
		{
			// After cancelSearch clears the flag, late updates from the cancelled pre-query do
			// nothing.
			if (!preQueryActive)
				return;

			if (queryResult.State == QueryState.Complete)
			{
				addMoreRules();
				// Cleared before Search runs: Search calls cancelSearch, which would otherwise
				// detach this handler and cancel a query that has already completed.
				needToRunPreQuery = false;
				preQueryActive = false;
				queryResult.Update -= rulePreQuery_Update;
				Search();
			}
		}

		private void addMoreRules()
		{
			if (RuleHosts == null)
				return;

			foreach (GameRuleHost host in RuleHosts)
			{
				if (host is ListBoxHost || host is ComboBoxHost)
				{
					// Values the pre-query saw for this rule across servers; empty ones are
					// skipped, and each other value is offered to the host through AddValue.
					ArrayList listValues = queryResult.GetRuleValues(host.GameRule.Name);

					foreach (string value in listValues)
					{
						if (String.IsNullOrEmpty(value))
							continue;

						host.AddValue(value);
					}
				}
			}
		}

		private void cancelSearch()
		{
			// Resetting progress to -1 ends IsSearching even when no query is running.
			StatusText = string.Empty;
			setSearchProgress(-1);

			if (queryResult != null)
			{
				queryResult.Cancel();
				// The handler to detach is chosen by preQueryActive before that flag is cleared,
				// so this order matters.
				if (preQueryActive)
					queryResult.Update -= rulePreQuery_Update;
				else
					queryResult.Update -= queryResult_Update;
				preQueryActive = false;
				queryResult = null;
			}
		}

		public void Search()
		{
			if (Service == null)
				return;

			cancelSearch();
			// Cleared in place instead of replaced, since this same list may be the one bound as
			// ServerInfoList.
			searchServerInfoList.Clear();	//used when rematching - list swapping is not efficient

			ArrayList rules = getRulesList();	//get rules the user entered into the search form

			// Ignoring rules takes priority over a host entry, and a host entry over the rule
			// filter; only the last mode sends a filter string.
			if (IgnoreAllRules)
			{
				queryResult = ApplicationState.Instance.ServerManager.ServerQuery(service, rules, null, null, null, false);
			}
			else if (!String.IsNullOrEmpty(hostOrIP))
			{
				//HostOrIP only
				queryResult = ApplicationState.Instance.ServerManager.ServerQuery(service, rules, hostOrIP, null, null, false);
			}
			else
			{
				// Rules only
				StringBuilder filter = buildQuery();

				// Max filter length check to avoid Query exception
				if (filter.Length > QueryResult.GetMaxFilterLength(service))
				{
					// The search is not started; cancelSearch has already reset status and
					// progress.
					System.Windows.Forms.MessageBox.Show(@"You have selected too many items to filter on.  Please select fewer search items and press ""Search.""", "Filter too complex");
					return;
				}

				string query = filter.ToString();
				lastQuery = query;

				queryResult = ApplicationState.Instance.ServerManager.ServerQuery(service, rules, null, query, query, false);
			}

			// Something is wrong
			if (queryResult == null)
				return;

			// Progress 0 marks the search as running until the update handler passes -1 on
			// completion.
			StatusText = queryResult.State.ToString();
			setSearchProgress(0);
			queryResult.Update += queryResult_Update;
		}

		private void queryResult_Update(object sender, QueryState lastQueryState, int percentDone)
		{
			QueryResult queryResult = (QueryResult)sender;

			if (queryResult.State == QueryState.Sending)
			{
				StatusText = " (" + percentDone + "%)";
				// Sending progress is halved with integer division, so 75 percent done shows as
				// 37.
				setSearchProgress(percentDone / 2);
			}

			// The smaller of the cap and the result count: with MaxServers 5 and 3 servers, 3 rows
			// are read.
			int adjustedMaxServers = Math.Min(MaxServers, queryResult.ServerCount);

			// Results are read once, on the move from Sending to Complete; other updates only
			// change status and progress.
			if (queryResult.State == QueryState.Complete && lastQueryState == QueryState.Sending)
			{
				setSearchProgress(-1);
				if (queryResult.ServerCount == 0)
				{
					App.ProfileOptions.SmartMatchShowCriteria = true; //show criteria field on zero match
					StatusText = "No servers match your criteria";
				}
				else
				{
					if (queryResult.ServerCount == 1)
						StatusText = "1 server matches your criteria";
					else
						StatusText = String.Format("Top {0} of {1} servers matching your criteria", adjustedMaxServers, queryResult.ServerCount);

					// Only searches that found servers store the filter as the service's last
					// query.
					App.ProfileOptions.ServiceOptions[service].LastQueryString = lastQuery;
				}
                for (int i = 0; i < adjustedMaxServers; i++)
                {
                    ServerData data = queryResult.GetServer(i, false);
                    // Servers whose data has not reached Complete are left out, so fewer rows than
                    // the cap can appear.
                    if (data.State == ServerDataState.Complete)
                    {
                        // Refresh ServerData
                        ServerInfo info = new ServerInfo(data);
                        info.IsFavorite = _profileServers.IsFavorite(data.JoinIPAndPort);
                        info.Recent = _profileServers.FindRecent(data.JoinIPAndPort);
                        searchServerInfoList.Add(info);
                    }
                }
                // DataSource is raised so bindings refresh after rows are added.
                OnUpdated("DataSource");
			}
		}

		#endregion

		public ArrayList getRulesList()
		{
			ArrayList rules = new ArrayList();

			if (RuleHosts != null)
			{
				foreach (GameRuleHost host in RuleHosts)
				{
					// We don't want _ranking here otherwise will be slow
					if (string.Compare(host.GameRule.Name, "_ranking", true) != 0)
						host.GetRuleDescription(rules);
				}
			}

			return rules;
		}

		/// <summary>
		/// Joins non-empty host query strings with " and ": components A, empty and B give "A and
		/// B"; no components give an empty filter.
		/// </summary>
		public StringBuilder buildQuery()
		{
			StringBuilder filter = new StringBuilder();

			foreach (GameRuleHost host in RuleHosts)
			{
				string component = host.QueryString;

				if (String.IsNullOrEmpty(component))
					continue;

				if (filter.Length > 0)
					filter.Append(" and ");

				filter.Append(component);
			}

			return filter;
		}

		private void updatePlayersLimit()
		{
			ArrayList listValues = queryResult.GetRuleValues("maxplayers");
			int maxLimit = 0;

			foreach (string value in listValues)
			{
				if (String.IsNullOrEmpty(value))
					continue;

				int newValue = 0;
				
				try
				{
					newValue = int.Parse(value);
				}
				catch { }

				if (newValue > maxLimit)
					maxLimit = newValue;
			}

			PlayerCountHost playerCountHost = (PlayerCountHost)FindHost(PlayerCount);
			if(playerCountHost != null)
			{
				playerCountHost.MinPlayers.MaxRange = maxLimit;
				playerCountHost.MaxPlayers.MaxRange = maxLimit;
			}
		}

		/// <summary>
		/// Works on whichever list is shown. A new favorite is added as a row only on the Favorites
		/// tab; elsewhere it just marks a row that is already shown.
		/// </summary>
		private void favorites_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			ServerInfoList currentServerInfoList = this.ServerInfoList;

			if (e.NewItems != null)
			{
				foreach (ServerRecord record in e.NewItems)
				{
					ServerInfo info = currentServerInfoList.Find(record.JoinIPAndPort);

					if (CurrentDataSource == SmartMatchTab.Favorites && info == null)
					{
						info = new ServerInfo(Service, record.Name, record.JoinIPAndPort);
						currentServerInfoList.Add(info);
					}

					if (info != null)
						info.IsFavorite = true;
				}
			}

			// Removing a favorite only clears the flag; the row stays even on the Favorites tab.
			if (e.OldItems != null)
			{
				foreach (ServerRecord record in e.OldItems)
				{
					ServerInfo info = currentServerInfoList.Find(record.JoinIPAndPort);

					if (info != null)
						info.IsFavorite = false;
				}
			}
		}

		private void updateInfo(ServerInfoList currentServerInfoList)
		{
			if (currentServerInfoList == null)
				return;

			// Rereads favorite, recent and redial state for each row from the profile store and
			// the server manager.
			foreach (ServerInfo info in currentServerInfoList)
			{
				info.IsFavorite = _profileServers.IsFavorite(info.JoinIPAndPort);
				info.Recent = _profileServers.Recents.Find(info.JoinIPAndPort);
				if (info.ServerData != null)
                {
					info.ServerData.ServerRedial = App.ServerManager.Redial.Contains(info.ServerData);
                }
			}
		}
		
		private void recents_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			ServerInfoList currentServerInfoList = this.ServerInfoList;

			if (e.NewItems != null)
			{
				foreach (ServerRecord record in e.NewItems)
				{
					ServerInfo info = currentServerInfoList.Find(record.JoinIPAndPort);

					// A new recent gets a row only on the Recents tab; rows already shown
					// elsewhere just get their recent record.
					if (CurrentDataSource == SmartMatchTab.Recents && info == null)
					{
						info = new ServerInfo(Service, record.Name, record.JoinIPAndPort);
						info.Recent = record;
						currentServerInfoList.Add(info);
					}

					if (info != null)
						info.Recent = record;
				}
			}

			if (e.OldItems != null)
			{
				foreach (ServerRecord record in e.OldItems)
				{
					ServerInfo info = currentServerInfoList.Find(record.JoinIPAndPort);

					// Unlike favorites, a removed recent loses its row on the Recents tab.
					if (info != null && CurrentDataSource == SmartMatchTab.Recents)
						currentServerInfoList.Remove(info);

					if (info != null)
						info.Recent = null;
				}
			}
		}
		
		private void redials_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (CurrentDataSource != SmartMatchTab.Redial)
				return;

			//regenerate the list for redials
			this.ServerInfoList = createRedialsList();
		}


		/// <summary>
		/// Each favorite becomes a row built from its stored name and address, marked favorite and
		/// linked to its recent record if one exists.
		/// </summary>
		private ServerInfoList createFavoritesList()
		{
			if (_profileServers == null)
				return null;

			ServerInfoList list = new ServerInfoList();

			foreach (ServerRecord record in _profileServers.Favorites)
			{
				ServerInfo info = new ServerInfo(Service, record.Name, record.JoinIPAndPort);
				info.IsFavorite = true;
				info.Recent = _profileServers.FindRecent(record.JoinIPAndPort);
				list.Add(info);
			}

			return list;
		}

		private ServerInfoList createRecentsList()
		{
			if (_profileServers == null)
				return null;

			ServerInfoList list = new ServerInfoList();

			foreach (ServerRecord record in _profileServers.Recents)
			{
				ServerInfo info = new ServerInfo(Service, record.Name, record.JoinIPAndPort);
				info.Recent = record;
				info.IsFavorite = _profileServers.IsFavorite(record.JoinIPAndPort);

				list.Add(info);
			}

			return list;
		}

		private ServerInfoList createRedialsList()
		{
			ServerInfoList list = new ServerInfoList();

			foreach (ServerData data in App.ServerManager.Redial)
			{
				// The redial list is shared across services; only entries for the current service
				// are shown.
				if (data.Service != Service)
					continue;

				ServerInfo info = new ServerInfo(data);
				info.IsFavorite = _profileServers.IsFavorite(data.JoinIPAndPort);
				info.Recent = _profileServers.FindRecent(data.JoinIPAndPort);
				list.Add(info);
			}

			return list;
		}

		private ServerInfoList createBuddiesList()
		{
			if (this.buddiesPlayingList == null)
				return null;

			ServerInfoList list = new ServerInfoList();

			// One row per distinct buddy address with no name: two buddies on the same server give
			// one row.
			foreach (Buddy buddy in this.buddiesPlayingList)
			{
				if (list.Find(buddy.Location.Address) == null)
				{
					ServerInfo info = new ServerInfo(Service, String.Empty, buddy.Location.Address);
					list.Add(info);
				}
			}

			return list;
		}


		#endregion

		#region IWeakEventListener Members

		/// <summary>
		/// Weak listener for favorites, recents and redial changes (wireEvents attaches the handlers
		/// directly instead). It returns false for any other manager or sender.
		/// </summary>
		bool IWeakEventListener.ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
		{
			if(managerType == typeof(CollectionChangedEventManager))
			{
				// Each source is matched by reference to the same collections wireEvents
				// subscribes to directly.
				if(sender == _profileServers.Favorites)
				{
					this.favorites_CollectionChanged(sender, (NotifyCollectionChangedEventArgs)e);
				}
				else if (sender == _profileServers.Recents)
				{
					this.recents_CollectionChanged(sender, (NotifyCollectionChangedEventArgs)e);
				}
				else if (sender == App.ServerManager.Redial)
				{
					this.redials_CollectionChanged(sender, (NotifyCollectionChangedEventArgs)e);
				}
				else
				{
					return false;
				}
				return true;
			}
			return false;
		}
		#endregion
	}
}
