using System;
using System.ComponentModel;
using System.Windows.Forms;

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
			SynchronizingObject = setup.SynchronizingObject;
			CommandLine = setup.CommandLine;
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

		public bool Initailized { get; private set; }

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
			Initailized = true;
			_readyState = ReadyState.Login;
			if (ReadyStateChanged != null)
				ReadyStateChanged(this, EventArgs.Empty);
		}

		public void Shutdown()
		{
			ShuttingDown = true;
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
		/// server sends; the ready state becomes Connected. False when the sign-in failed (the
		/// connection's Error and LastError tell why).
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
			return true;
		}

		/// <summary>
		/// Closes the chats, keeps the changed groups and signs out; the ready state goes through
		/// LoggingOff back to Login.
		/// </summary>
		public bool LogOff()
		{
			if (_peopleManager == null)
				return false;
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
		/// A location can be followed when it names a server to join.
		/// </summary>
		public bool CanGoToLocation(BelbeTia.Presence.Location location)
		{
			return location != null && location.Link != BelbeTia.GOA.LocationLink.None && location.Address.Length > 0;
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
		}

		private void Connection_BuddyRequestReceived(object sender, BelbeTia.Presence.MessageEventArgs e)
		{
			UIEvents.OnShowBuddyAuthorization(e.Message, false);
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
		/// Joins the server: its game starts with the server's address, and the server goes to the top
		/// of the user's recent servers, with the time the game ran once it ends.
		/// </summary>
		public void GoToLocation(BelbeTia.Servers.ServerData server)
		{
			if (!_processMonitor.Launch(server.Service, server.JoinIPAndPort))
				return;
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
		private readonly ProcessMonitor _processMonitor = new ProcessMonitor();
		private readonly ProfileOptions _profileOptions = new ProfileOptions();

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
		/// The games and patches that run.
		/// </summary>
		public ProcessMonitor ProcessMonitor
		{
			get { return _processMonitor; }
		}

		/// <summary>
		/// The signed-in player's options.
		/// </summary>
		public ProfileOptions ProfileOptions
		{
			get { return _profileOptions; }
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
	}
}
