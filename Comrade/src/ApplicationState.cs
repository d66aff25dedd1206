using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

using BelbeTia.Downloader;
using Comrade.Reactions;

namespace Comrade
{
	/// <summary>
	/// The program's state: it owns the connection, the managers of the games, comrades and downloads, and
	/// tells the windows what happens through UIEvents. It needs no WPF type.
	/// </summary>
	public class ApplicationState : IWin32Window
	{
		private static ApplicationState _instance;
		private ReadyState _readyState = ReadyState.Login;

		/// <summary>
		/// The state of the program that <paramref name="setup"/> has set up.
		/// </summary>
		public ApplicationState(ApplicationSetup setup)
		{
			_instance = this;
			_setup = setup;
			SynchronizingObject = setup.SynchronizingObject;
			CommandLine = setup.CommandLine;
			_connection.StateChanged += Connection_StateChanged;
		}

		/// <summary>
		/// The one state of the running program.
		/// </summary>
		public static ApplicationState Instance
		{
			get { return _instance; }
		}

		public static string AppName
		{
			get { return "Comrade"; }
		}

		/// <summary>
		/// The handle of the program's main window, which the WinForms dialogs take as their owner.
		/// </summary>
		public IntPtr Handle { get; set; }

		public bool Initialized { get; private set; }

		public bool ShuttingDown { get; private set; }

		public ReadyState ReadyState
		{
			get { return _readyState; }
		}

		public event EventHandler ReadyStateChanged;

		private void SetReadyState(ReadyState state)
		{
			if (_readyState == state)
				return;
			_readyState = state;
			if (ReadyStateChanged != null)
				ReadyStateChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Creates the connection and the managers, then shows the sign-in.
		/// </summary>
		public void Start()
		{
			StartApplication();
			Initialized = true;
			_readyState = ReadyState.Login;
			if (ReadyStateChanged != null)
				ReadyStateChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Signs out and stops the downloads; the program is ending.
		/// </summary>
		public void Shutdown()
		{
			ShuttingDown = true;
			if (_peopleManager != null)
				SignOut();
			StopApplication();
		}

		#region Presence
		private readonly BelbeTia.Presence.Connection _connection = new BelbeTia.Presence.Connection();
		private readonly ChatSessionManager _chatSessionManager = new ChatSessionManager();
		private readonly Timer _thinkTimer = new Timer();
		private PeopleManager _peopleManager;
		private BigBuddyManager _bigBuddyManager;
		private GroupManager _groupManager;
		private GroupManagement.BuddyList _buddyList;
		private BelbeTia.Presence.BuddySyncManager _buddySyncManager;
		private MetaData.ProfileDataManager _profileDataManager;

		/// <summary>
		/// The connection to the presence server, for sign-in, buddies and chat.
		/// </summary>
		public BelbeTia.Presence.Connection Connection
		{
			get { return _connection; }
		}

		/// <summary>
		/// The people of the signed-in player's world; null while nobody is signed in.
		/// </summary>
		public PeopleManager PeopleManager
		{
			get { return _peopleManager; }
		}

		public ChatSessionManager ChatSessionManager
		{
			get { return _chatSessionManager; }
		}

		public BigBuddyManager BigBuddyManager
		{
			get { return _bigBuddyManager; }
		}

		/// <summary>
		/// The root of the signed-in player's buddy list tree.
		/// </summary>
		public GroupManager GroupManager
		{
			get { return _groupManager; }
		}

		/// <summary>
		/// The buddy list tree, flattened for the buddy list window.
		/// </summary>
		public GroupManagement.BuddyList BuddyList
		{
			get { return _buddyList; }
		}

		/// <summary>
		/// Which contacts on other messengers are players here.
		/// </summary>
		public BelbeTia.Presence.BuddySyncManager BuddySyncManager
		{
			get { return _buddySyncManager; }
		}

		public MetaData.ProfileDataManager ProfileDataManager
		{
			get { return _profileDataManager; }
		}

		/// <summary>
		/// The person with this profile ID.
		/// </summary>
		public static Person GetPerson(int id)
		{
			return Instance.PeopleManager.GetPerson(id);
		}

		/// <summary>
		/// Opens, or brings up, the chat with a player.
		/// </summary>
		public IChatSession CreateGpSession(int id)
		{
			IChatSession session = _chatSessionManager.GetGpSession(_connection.ConnectedProfile.ID, id);
			UIEvents.OnShowBuddyChat(session, true);
			return session;
		}

		/// <summary>
		/// The signed-in player's own mode.
		/// </summary>
		public BelbeTia.Presence.OnlineMode GetOnlineMode()
		{
			if (!_connection.IsConnected)
				return BelbeTia.Presence.OnlineMode.Offline;
			return GetOnlineMode(_connection.Status);
		}

		/// <summary>
		/// Sets the signed-in player's mode; his status text and location stay.
		/// </summary>
		public void SetOnlineMode(BelbeTia.Presence.OnlineMode mode)
		{
			BelbeTia.GOA.GPStatus status = BelbeTia.GOA.GPStatus.Online;
			if (mode == BelbeTia.Presence.OnlineMode.Offline)
				status = BelbeTia.GOA.GPStatus.Offline;
			else if (mode == BelbeTia.Presence.OnlineMode.Away)
				status = BelbeTia.GOA.GPStatus.Away;
			else if (mode == BelbeTia.Presence.OnlineMode.Playing)
				status = BelbeTia.GOA.GPStatus.Playing;
			if (status != _connection.Status)
				_connection.SetStatus(status, _connection.StatusString, _connection.LocationString);
		}

		/// <summary>
		/// Signs in, reads the ambassadors and the player's groups, and starts taking in what the
		/// server sends; the ready state becomes Connected, and Ready once the player's options and
		/// downloads are loaded. False when the sign-in failed (the connection's Error and LastError
		/// tell why).
		/// </summary>
		public bool LogOn(string login, string password)
		{
			if (!_connection.Connect(login, password))
				return false;
			_connection.MessageReceived += Connection_MessageReceived;
			_connection.BuddyRequestReceived += Connection_BuddyRequestReceived;
			_peopleManager = new PeopleManager(_connection);
			_bigBuddyManager = new BigBuddyManager(_connection);
			_groupManager = new GroupManager(_connection, _bigBuddyManager);
			_groupManager.Load(GroupsFile);
			_buddySyncManager = new BelbeTia.Presence.BuddySyncManager(_connection);
			_profileDataManager = new MetaData.ProfileDataManager(_connection);
			if (_buddyList == null)
				_buddyList = new GroupManagement.BuddyList();
			_thinkTimer.Interval = 1000;
			_thinkTimer.Tick -= ThinkTimer_Tick;
			_thinkTimer.Tick += ThinkTimer_Tick;
			_thinkTimer.Start();
			SetReadyState(ReadyState.Connected);
			SignedIn();
			return true;
		}

		/// <summary>
		/// Closes the chats, keeps the changed groups and signs out; the ready state goes through
		/// LoggingOff back to Login. False when nobody is signed in or the user chose to stay
		/// (CanLogOff).
		/// </summary>
		public bool LogOff()
		{
			if (_peopleManager == null || !CanLogOff(true))
				return false;
			return SignOut();
		}

		private bool SignOut()
		{
			SetReadyState(ReadyState.LoggingOff);
			_thinkTimer.Stop();
			_connection.MessageReceived -= Connection_MessageReceived;
			_connection.BuddyRequestReceived -= Connection_BuddyRequestReceived;
			_chatSessionManager.Close();
			if (_buddyList.IsDirty)
			{
				_groupManager.Save(GroupsFile);
				_buddyList.IsDirty = false;
			}
			_groupManager.Destroy();
			_peopleManager.Close();
			_peopleManager = null;
			SigningOut();
			_connection.Disconnect();
			SetReadyState(ReadyState.Login);
			return true;
		}

		/// <summary>
		/// Takes in what the presence server sent and tidies the people; the program calls it every
		/// second while signed in.
		/// </summary>
		public void Think()
		{
			_connection.Think();
			if (_peopleManager != null)
				_peopleManager.Think();
		}

		/// <summary>
		/// The mode a buddy is seen in, from his status.
		/// </summary>
		public static BelbeTia.Presence.OnlineMode GetOnlineMode(BelbeTia.Presence.Buddy buddy)
		{
			return GetOnlineMode(buddy.Status);
		}

		private static BelbeTia.Presence.OnlineMode GetOnlineMode(BelbeTia.GOA.GPStatus status)
		{
			switch (status)
			{
				case BelbeTia.GOA.GPStatus.Offline:
					return BelbeTia.Presence.OnlineMode.Offline;
				case BelbeTia.GOA.GPStatus.Away:
					return BelbeTia.Presence.OnlineMode.Away;
				case BelbeTia.GOA.GPStatus.Playing:
				case BelbeTia.GOA.GPStatus.Staging:
					return BelbeTia.Presence.OnlineMode.Playing;
				default:
					return BelbeTia.Presence.OnlineMode.Online;
			}
		}

		/// <summary>
		/// A location can be followed when it names a server to join, or a web page.
		/// </summary>
		public bool CanGoToLocation(BelbeTia.Presence.Location location)
		{
			return location != null && (IsWebPage(location) || location.Link != BelbeTia.GOA.LocationLink.None && location.Address.Length > 0);
		}

		public bool CanGoToLocation(string location)
		{
			return CanGoToLocation(BelbeTia.Presence.Location.Create(location));
		}

		private static bool IsWebPage(BelbeTia.Presence.Location location)
		{
			return string.Compare(location.Protocol, Uri.UriSchemeHttp, true) == 0 || string.Compare(location.Protocol, Uri.UriSchemeHttps, true) == 0;
		}

		private string GroupsFile
		{
			get { return System.IO.Path.Combine(_connection.ConnectedProfile.DataRoot, "groups.txt"); }
		}

		private void ThinkTimer_Tick(object sender, EventArgs e)
		{
			Think();
		}

		/// <summary>
		/// A message goes to the chat session with its sender, which is opened if need be.
		/// </summary>
		private void Connection_MessageReceived(object sender, BelbeTia.Presence.MessageEventArgs e)
		{
			IChatSession session = _chatSessionManager.GetGpSession(e.Message);
			session.Messages.Add(e.Message);
			UIEvents.OnShowBuddyChat(session, false);
			UIEvents.OnSoundNewMessage(session, false);
			_notices.Add(new GpMessageNotice(e.Message, _connection.GetProfile(e.Message.From)));
		}

		private void Connection_BuddyRequestReceived(object sender, BelbeTia.Presence.MessageEventArgs e)
		{
			UIEvents.OnShowBuddyAuthorization(e.Message, false);
			_notices.Add(new BuddyRequestNotice(e.Message, _connection.GetProfile(e.Message.From)));
		}

		/// <summary>
		/// Lets the user ask a player to become his buddy.
		/// </summary>
		public void ShowRequestComrade(int id)
		{
			UIEvents.OnShowRequestComrade(id);
		}

		/// <summary>
		/// When the connection dropped while the player was signed in; null while it is up, and after a log off. The
		/// main window offers a reconnect meanwhile.
		/// </summary>
		public DateTime? ConnectionLost { get; private set; }

		/// <summary>
		/// A reconnect that fails keeps the time of the drop.
		/// </summary>
		private void Connection_StateChanged(object sender, EventArgs e)
		{
			if (_connection.State == BelbeTia.Presence.ConnectionState.Disconnected && _readyState == ReadyState.Ready && ConnectionLost == null)
				ConnectionLost = DateTime.Now;
			else if (_connection.State != BelbeTia.Presence.ConnectionState.Disconnected && _connection.State != BelbeTia.Presence.ConnectionState.Connecting)
				ConnectionLost = null;
		}
		#endregion

		#region Games
		private readonly BelbeTia.Services.ServiceManager _serviceManager = new BelbeTia.Services.ServiceManager();

		/// <summary>
		/// The services catalogue, with the installed games and their patches.
		/// </summary>
		public BelbeTia.Services.ServiceManager ServiceManager
		{
			get { return _serviceManager; }
		}

		/// <summary>
		/// The games are the services the program supports (the catalogue's game entries).
		/// </summary>
		public static bool IsServiceSupported(BelbeTia.Services.Service service)
		{
			return service is BelbeTia.Services.GameService;
		}

		private readonly ProcessMonitor _processMonitor = new ProcessMonitor();

		/// <summary>
		/// The games and patches the program started.
		/// </summary>
		public ProcessMonitor ProcessMonitor
		{
			get { return _processMonitor; }
		}

		/// <summary>
		/// The game a location's protocol names (its scope), or null.
		/// </summary>
		public BelbeTia.Services.Service GetCompatibleService(string protocol)
		{
			return _serviceManager.GetFromScope(protocol);
		}

		/// <summary>
		/// SmartMatch can browse the game's servers.
		/// </summary>
		public bool CanQueryGame(BelbeTia.Services.Service service)
		{
			return service.IsSmartMatchCapable;
		}

		/// <summary>
		/// A game the program supports can be launched: with <paramref name="installed"/> only when it
		/// is installed, with <paramref name="notRunning"/> only when it does not run already, and never
		/// while its patch runs. With <paramref name="tellWhy"/> the user is told why not.
		/// </summary>
		public bool CanLaunchGame(BelbeTia.Services.Service service, bool installed, bool notRunning, bool tellWhy)
		{
			if (!IsServiceSupported(service))
				return false;
			if (installed && !service.Installed)
			{
				if (tellWhy)
					UIEvents.OnShowServiceNotInstalled(service);
				return false;
			}
			RunningProcess running = _processMonitor.Find(service);
			if (running != null && running.Path != service.RunPath)
			{
				if (tellWhy)
					UIEvents.OnShowUI(UIEvents.UIScreen.CannotRunGameWhilePatching, service);
				return false;
			}
			return !notRunning || running == null;
		}

		public void LaunchGame(BelbeTia.Services.Service service)
		{
			if (CanLaunchGame(service, true, true, true))
				_processMonitor.Launch(service, null);
		}

		/// <summary>
		/// Follows a location: a web page opens in the browser, signed in; a server is joined with its
		/// game. <paramref name="moreInfo"/> names where the user clicked; it is not needed.
		/// </summary>
		public void GoToLocation(BelbeTia.Presence.Location location, string moreInfo)
		{
			if (IsWebPage(location))
			{
				GotoURL(location.LocationString, true);
				return;
			}
			BelbeTia.Services.Service service = GetCompatibleService(location.Protocol);
			if (service != null && CanLaunchGame(service, true, true, true) && _processMonitor.Launch(service, location.Address))
				SetLocation(service, location.Address);
		}

		/// <summary>
		/// The signed-in player's comrades see the server he joined: "scope://address/join", as
		/// Buddy.Location reads it.
		/// </summary>
		private void SetLocation(BelbeTia.Services.Service service, string address)
		{
			if (_peopleManager != null)
				_connection.SetStatus(_connection.Status, _connection.StatusString, service.Scope + "://" + address + "/join");
		}

		/// <summary>
		/// Opens the game's information page.
		/// </summary>
		public static void GetGameInfo(BelbeTia.Services.Service service)
		{
			GotoURL(service.InfoURL);
		}

		/// <summary>
		/// The arena page where players of the game compete.
		/// </summary>
		public static string CompeteURL(BelbeTia.Services.Service service)
		{
			return "http://arena.gamenet.example/compete/default.aspx?game=" + Uri.EscapeDataString(service.Scope);
		}

		/// <summary>
		/// While a game the program started runs (not a patch), the player is Playing; once none
		/// runs, he is Online and his location is cleared.
		/// </summary>
		private void ProcessMonitor_ActiveProcessChanged(object sender, EventArgs e)
		{
			bool playing = false;
			foreach (RunningProcess process in _processMonitor.RunningProcesses)
				playing |= process.Service != null && process.Path == process.Service.RunPath;
			if (_peopleManager != null)
				SetOnlineMode(playing ? BelbeTia.Presence.OnlineMode.Playing : BelbeTia.Presence.OnlineMode.Online);
			if (_peopleManager != null && !playing && _connection.LocationString.Length > 0)
				_connection.SetStatus(_connection.Status, _connection.StatusString, String.Empty);
		}
		#endregion

		#region SmartMatch
		private readonly BelbeTia.Servers.ServerManager _serverManager = new BelbeTia.Servers.ServerManager();

		/// <summary>
		/// Queries the games' servers, and keeps the redial list.
		/// </summary>
		public BelbeTia.Servers.ServerManager ServerManager
		{
			get { return _serverManager; }
		}

		/// <summary>
		/// Joins the server: its game starts with the server's address, the server is the player's
		/// location, and it goes to the top of the user's recent servers, with the time the game ran
		/// once it ends.
		/// </summary>
		public void GoToLocation(BelbeTia.Servers.ServerData server)
		{
			if (!_processMonitor.Launch(server.Service, server.JoinIPAndPort))
				return;
			SetLocation(server.Service, server.JoinIPAndPort);
			SmartMatch.ProfileServers servers = SmartMatch.ProfileServers.Get(server.Service);
			SmartMatch.ServerRecord recent = servers.AddRecent(server.ServerName, server.JoinIPAndPort);
			servers.Save();
			RunningProcess game = _processMonitor.Find(server.Service);
			DateTime started = DateTime.UtcNow;
			System.Collections.Specialized.NotifyCollectionChangedEventHandler ended = null;
			ended = delegate(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
			{
				if (e.OldItems == null || !e.OldItems.Contains(game))
					return;
				_processMonitor.RunningProcesses.CollectionChanged -= ended;
				recent.TotalPlayTime += DateTime.UtcNow - started;
				servers.Save();
			};
			_processMonitor.RunningProcesses.CollectionChanged += ended;
		}
		#endregion

		#region Library
		private readonly ServiceCollections _serviceCollections = new ServiceCollections();
		private readonly DigitalLibrary.DigitalLibraryManager _digitalLibraryManager = new DigitalLibrary.DigitalLibraryManager();

		/// <summary>
		/// The installed games and all supported games.
		/// </summary>
		public ServiceCollections ServiceCollections
		{
			get { return _serviceCollections; }
		}

		/// <summary>
		/// Everything the player has: installed games, owned products and downloads.
		/// </summary>
		public DigitalLibrary.DigitalLibraryManager DigitalLibraryManager
		{
			get { return _digitalLibraryManager; }
		}

		/// <summary>
		/// Queues the download of a file for the signed-in user.
		/// </summary>
		public void StartDownload(int fileId)
		{
			BelbeTia.Downloader.Queue.DownloadProtocol protocol = new BelbeTia.Downloader.Queue.DownloadProtocol();
			protocol.FileId = fileId.ToString();
			BelbeTia.Downloader.Queue.Add(protocol, _connection.ConnectedUserID);
		}

		/// <summary>
		/// Removes the download of a file, with its files.
		/// </summary>
		public static void RemoveDownload(int fileId)
		{
			BelbeTia.Downloader.Queue.Instance.Remove(fileId, true);
		}

		/// <summary>
		/// Counts how far a download or its install came.
		/// </summary>
		public void UpdateMetrics(BelbeTia.Downloader.Record record, DownloadProgress progress)
		{
			BelbeTia.Core.Diagnostics.Metrics.TrackAction(GetType().ToString(), progress.ToString(), "fileid", record.FileID.ToString());
		}

		/// <summary>
		/// Acting on a patch notice goes to the patch of its game.
		/// </summary>
		public static void PatchNoticeAction(BelbeTia.Services.PatchInfo patchInfo)
		{
			UIEvents.OnPatchNoticeAction(patchInfo.Service);
		}
		#endregion

		#region Start-up

		private readonly Notices _notices = new Notices();

		/// <summary>
		/// The UI thread, which timers and process events are handed to.
		/// </summary>
		public ISynchronizeInvoke SynchronizingObject { get; private set; }

		/// <summary>
		/// The command line to act on: the program's own, or a later copy's that asks for another login.
		/// </summary>
		public CommandLine CommandLine { get; set; }

		/// <summary>
		/// The alerts, newest first.
		/// </summary>
		public Notices Notices
		{
			get { return _notices; }
		}

		#endregion

		#region Application

		private readonly ApplicationSetup _setup;
		private readonly List<KeyValuePair<string, string>> _savedProtocols = new List<KeyValuePair<string, string>>();
		private readonly WhatsNew.Feed _whatsNewFeed = new WhatsNew.Feed();
		private readonly AccountLinkManager _accountLinkManager = new AccountLinkManager();
		private System.Timers.Timer _queueTimer;
		private Queue _queue;
		private ProfileOptions _profileOptions;

		/// <summary>
		/// The signed-in player's options; null while nobody is signed in.
		/// </summary>
		public ProfileOptions ProfileOptions
		{
			get { return _profileOptions; }
		}

		/// <summary>
		/// The news the program shows in the What's New window.
		/// </summary>
		public WhatsNew.Feed WhatsNewFeed
		{
			get { return _whatsNewFeed; }
		}

		/// <summary>
		/// The links of the players' accounts with the games' own accounts.
		/// </summary>
		public AccountLinkManager AccountLinkManager
		{
			get { return _accountLinkManager; }
		}

		/// <summary>
		/// Alerts pop up unless the user is playing.
		/// </summary>
		public bool AllowAlerts
		{
			get { return GetOnlineMode() != BelbeTia.Presence.OnlineMode.Playing; }
		}

		/// <summary>
		/// The user may sign out now: with <paramref name="prompt"/>, while a download runs and his
		/// options ask for it, the windows are asked first (UIEvents.LogOffPrompt) and may refuse.
		/// </summary>
		public bool CanLogOff(bool prompt)
		{
			if (prompt && _profileOptions != null && _profileOptions.PromptBeforeLogOff && Queue.IsDownloading(true))
				return UIEvents.OnLogOffPrompt();
			return true;
		}

		/// <summary>
		/// The program may close, unless it is signing the user out.
		/// </summary>
		public bool CanExitApplication()
		{
			return _readyState != ReadyState.LoggingOff;
		}

		/// <summary>
		/// Closes the windows, which ends the program.
		/// </summary>
		public void ExitApplication()
		{
			UIEvents.OnExitApplication();
		}

		public void ShowMainWindow(bool notice)
		{
			UIEvents.OnShowMainWindow(notice);
		}

		/// <summary>
		/// Keeps a comrade: link until <paramref name="login"/> (any user when empty) signs in; it is
		/// then queued for him.
		/// </summary>
		public void SaveProtocol(string login, string protocol)
		{
			if (protocol != null)
				_savedProtocols.Add(new KeyValuePair<string, string>(login, protocol));
		}

		/// <summary>
		/// Shows the downloads with the queued file selected.
		/// </summary>
		public void DownloadQueueCheck(string fileId)
		{
			foreach (Record record in Queue.Instance.Records)
			{
				if (record.FileID.ToString() == fileId)
				{
					UIEvents.OnShowDownloads(record.FileID);
					return;
				}
			}
		}

		/// <summary>
		/// Checks for an update of the program and shows the update window.
		/// </summary>
		public void ShowUpdateCheck(bool force)
		{
			_setup.CheckForUpdates();
			UIEvents.OnShowUpdateCheck(force);
		}

		/// <summary>
		/// Reads the news and shows them: all of them, or with <paramref name="alwaysShow"/> false
		/// only those the user has not seen, and nothing when there are none.
		/// </summary>
		public void ShowWhatsNew(bool alwaysShow)
		{
			_whatsNewFeed.ShowNewOnly = !alwaysShow;
			_whatsNewFeed.Load();
			if (alwaysShow || _whatsNewFeed.Items.Count > 0)
				UIEvents.OnShowUI(UIEvents.UIScreen.WhatsNew, null);
		}

		/// <summary>
		/// Plays one of the program's sounds (Sounds\NAME.wav in its folder), when it is there.
		/// </summary>
		public void PlaySound(string name)
		{
			string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.Combine("Sounds", name + ".wav"));
			if (File.Exists(file))
				new System.Media.SoundPlayer(file).Play();
		}

		/// <summary>
		/// Opens a web page in the user's browser.
		/// </summary>
		public static void GotoURL(string url)
		{
			Process.Start(url);
		}

		/// <summary>
		/// Opens a web page in the user's browser; with <paramref name="redirect"/> the site signs the
		/// user in (RedirectUrl).
		/// </summary>
		public void GotoURL(string url, bool redirect)
		{
			GotoURL(redirect ? RedirectUrl(url) : url);
		}

		/// <summary>
		/// The address that opens <paramref name="url"/> with the signed-in user's login ticket, through
		/// the redirect page the settings name (ApplicationState.RedirectUrl); the url itself while
		/// nobody is signed in.
		/// </summary>
		public static string RedirectUrl(string url)
		{
			string redirect = ConfigurationSettings.AppSettings["ApplicationState.RedirectUrl"];
			if (string.IsNullOrEmpty(redirect) || Instance == null || !Instance.Connection.IsConnected)
				return url;
			return redirect + "?ticket=" + Uri.EscapeDataString(Instance.Connection.GetLoginTicket()) + "&url=" + Uri.EscapeDataString(url);
		}

		/// <summary>
		/// The download queue runs, pumped on the UI thread, and the installed games are followed; an
		/// application update found by the update check becomes an alert.
		/// </summary>
		private void StartApplication()
		{
			_queue = Queue.Instance;
			_queue.Records.CollectionChanged += Records_CollectionChanged;
			foreach (Record record in _queue.Records)
				record.PropertyChanged += Record_PropertyChanged;
			_queueTimer = new System.Timers.Timer(500);
			_queueTimer.SynchronizingObject = SynchronizingObject;
			_queueTimer.Elapsed += QueueTimer_Elapsed;
			_queueTimer.Start();
			_setup.Versioning.PatchAvailableChanged += Versioning_PatchAvailableChanged;
			Versioning_PatchAvailableChanged(_setup.Versioning, EventArgs.Empty);
			_processMonitor.ActiveProcessChanged += ProcessMonitor_ActiveProcessChanged;
			_serviceCollections.Initialize();
			_serviceManager.PropertyChanged += ServiceManager_PropertyChanged;
		}

		/// <summary>
		/// Stops the downloads; the queue gets a few seconds to finish its shutdown.
		/// </summary>
		private void StopApplication()
		{
			_queueTimer.Stop();
			_setup.Versioning.PatchAvailableChanged -= Versioning_PatchAvailableChanged;
			_serviceManager.PropertyChanged -= ServiceManager_PropertyChanged;
			_serviceCollections.Close();
			Queue.Shutdown();
			for (int i = 0; i < 100 && !Queue.IsShutdown; i++)
			{
				Queue.Think(DateTime.Now);
				System.Threading.Thread.Sleep(50);
			}
		}

		/// <summary>
		/// The player's options, downloads and library are loaded, and the links kept for him queued;
		/// the program is Ready, and shows the news he has not seen and the display driver alert.
		/// </summary>
		private void SignedIn()
		{
			_profileOptions = ProfileOptions.Load(ProfileOptionsFile);
			_groupManager.FollowOptions(_profileOptions);
			Record.DefaultDirectory = _profileOptions.DownloadFolder;
			Queue.UserId = _connection.ConnectedUserID;
			Queue.Ticket = _connection.GetLoginTicket();
			if (_queue != null)
				_queue.IsSuspended = false;
			BelbeTia.Presence.Profile me = _connection.ConnectedProfile;
			foreach (KeyValuePair<string, string> saved in _savedProtocols.ToArray())
			{
				if (!string.IsNullOrEmpty(saved.Key) && string.Compare(saved.Key, me.Email, true) != 0 && string.Compare(saved.Key, me.UniqueNick, true) != 0)
					continue;
				_savedProtocols.Remove(saved);
				Queue.DownloadProtocol protocol = Queue.Parse(saved.Value);
				if (protocol != null && Queue.Add(protocol, _connection.ConnectedUserID))
					DownloadQueueCheck(protocol.FileId);
			}
			if (_queue != null)
				_digitalLibraryManager.Initialize();
			SetReadyState(ReadyState.Ready);
			ShowWhatsNew(false);
			DisplayDriverCheck.CheckDriver();
		}

		/// <summary>
		/// Keeps the player's options; his library closes and his downloads stop until he signs in
		/// again.
		/// </summary>
		private void SigningOut()
		{
			if (_digitalLibraryManager.IsInitialized)
				_digitalLibraryManager.Close();
			_profileOptions.Save(ProfileOptionsFile);
			_profileOptions = null;
			if (_queue != null)
				_queue.IsSuspended = true;
		}

		private string ProfileOptionsFile
		{
			get { return Path.Combine(_connection.ConnectedProfile.DataRoot, "options.xml"); }
		}

		private void QueueTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			Queue.Think(DateTime.Now);
		}

		/// <summary>
		/// A new download is held paused when the user paused them all.
		/// </summary>
		private void Records_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.OldItems != null)
			{
				foreach (Record record in e.OldItems)
					record.PropertyChanged -= Record_PropertyChanged;
			}
			if (e.NewItems != null)
			{
				foreach (Record record in e.NewItems)
				{
					record.PropertyChanged += Record_PropertyChanged;
					if (_profileOptions != null && _profileOptions.PauseAll)
						record.IsPaused = true;
				}
			}
		}

		/// <summary>
		/// A download whose files could not be deleted when it was removed stays, and the user is told.
		/// </summary>
		private void Record_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "State" || e.PropertyName == "DetailedState")
				UIEvents.OnDownloadStateChanged((Record)sender);
			if (e.PropertyName == "DetailedState" && ((Record)sender).DetailedState == Record.DetailedStateEnum.stateFinalError_FileDelete)
				UIEvents.OnShowUI(UIEvents.UIScreen.RecordDeleteFailed, sender);
		}

		/// <summary>
		/// The library of the signed-in player starts once the games' patches are known.
		/// </summary>
		private void ServiceManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "IsPatchInfoLoaded" && _profileOptions != null)
				SynchronizingObject.BeginInvoke(new MethodInvoker(_digitalLibraryManager.Initialize), null);
		}

		private void Versioning_PatchAvailableChanged(object sender, EventArgs e)
		{
			if (_setup.Versioning.PatchAvailable)
				_notices.Add(new ApplicationUpdateNotice(_setup.Versioning.PatchName));
			else
				_notices.Remove(typeof(ApplicationUpdateNotice), null);
		}

		#endregion

		#region Dialogs

		/// <summary>
		/// The options dialog, open on <paramref name="page"/>; OK keeps the signed-in player's options.
		/// </summary>
		public void ShowOptionsForm(OptionsPage page)
		{
			if (ShowDialog(new OptionsForm(page)) == DialogResult.OK)
				SaveProfileOptions();
		}

		/// <summary>
		/// Edits the signed-in player's profile.
		/// </summary>
		public void ShowEditProfileForm()
		{
			ShowDialog(new EditProfileForm(_connection.ConnectedProfile));
		}

		/// <summary>
		/// Asks, then removes the comrade <paramref name="id"/>; with <paramref name="block"/> blocking
		/// him is offered checked.
		/// </summary>
		public void ShowRemoveIgnoreForm(int id, bool block)
		{
			ShowDialog(new RemoveIgnoreForm(_connection, id, block));
		}

		/// <summary>
		/// The players who have the signed-in player as a comrade.
		/// </summary>
		public void ShowReverseBuddiesForm()
		{
			ShowDialog(new ReverseBuddiesForm(_connection));
		}

		public void ShowAbout()
		{
			ShowDialog(new AboutForm());
		}

		/// <summary>
		/// Scans for installed games and lists them.
		/// </summary>
		public void ShowDetectForm()
		{
			ShowDialog(new DetectForm(_serviceManager));
		}

		/// <summary>
		/// The initial set-up; <paramref name="force"/> is the menu's call, the only one there is.
		/// </summary>
		public void ShowFirstRunWizard(bool force)
		{
			if (ShowDialog(new FirstRunWizard(_serviceManager)) == DialogResult.OK)
				SaveProfileOptions();
		}

		/// <summary>
		/// The options of a game (the first when <paramref name="service"/> is null) and its account link.
		/// </summary>
		public void GameOptions(BelbeTia.Services.Service service)
		{
			if (ShowDialog(new GameOptionsForm(this, service)) == DialogResult.OK)
				SaveProfileOptions();
		}

		public void ShowAccountLinkForm(BelbeTia.Services.Service service)
		{
			GameOptions(service);
		}

		private void SaveProfileOptions()
		{
			if (_profileOptions != null)
				_profileOptions.Save(ProfileOptionsFile);
		}

		/// <summary>
		/// Shows a dialog over the main window, when there is one, and disposes of it.
		/// </summary>
		private DialogResult ShowDialog(Form form)
		{
			using (form)
				return form.ShowDialog(Handle == IntPtr.Zero ? null : this);
		}

		#endregion
	}
}
