using System;

using BelbeTia.Core.Reactions;

namespace Comrade
{
	/// <summary>
	/// What the program asks of its windows: the windows subscribe (UIEventHandlers.WireEvents) and act.
	/// </summary>
	public static class UIEvents
	{
		#region Presence
		public delegate void ShowBuddyChatEventHandler(object sender, ShowBuddyChatEventArgs e);

		public delegate void SoundNewMessageEventHandler(object sender, SoundNewMessageEventArgs e);

		public delegate void ShowBuddyAuthorizationEventHandler(object sender, ShowBuddyAuthorizationEventArgs e);

		public class ShowBuddyChatEventArgs : System.EventArgs
		{
			public ShowBuddyChatEventArgs(IChatSession chatSession, bool activate)
			{
				ChatSession = chatSession;
				Activate = activate;
			}

			public IChatSession ChatSession { get; private set; }

			public bool Activate { get; private set; }
		}

		public class SoundNewMessageEventArgs : System.EventArgs
		{
			public SoundNewMessageEventArgs(IChatSession chatSession, bool whenWindowFocused)
			{
				ChatSession = chatSession;
				WhenWindowFocused = whenWindowFocused;
			}

			public IChatSession ChatSession { get; private set; }

			/// <summary>
			/// Sound even when the session's window has the focus.
			/// </summary>
			public bool WhenWindowFocused { get; private set; }
		}

		public class ShowBuddyAuthorizationEventArgs : System.EventArgs
		{
			public ShowBuddyAuthorizationEventArgs(BelbeTia.Presence.Message message, bool activate)
			{
				Message = message;
				Activate = activate;
			}

			/// <summary>
			/// The request: its sender and text.
			/// </summary>
			public BelbeTia.Presence.Message Message { get; private set; }

			public bool Activate { get; private set; }
		}

		/// <summary>
		/// Show the window of a chat session.
		/// </summary>
		public static event ShowBuddyChatEventHandler ShowBuddyChat;

		/// <summary>
		/// A message arrived in a chat session.
		/// </summary>
		public static event SoundNewMessageEventHandler SoundNewMessage;

		/// <summary>
		/// A player asks to become a buddy: let the user accept or deny.
		/// </summary>
		public static event ShowBuddyAuthorizationEventHandler ShowBuddyAuthorization;

		public static void OnShowBuddyChat(IChatSession chatSession, bool activate)
		{
			if (ShowBuddyChat != null)
				ShowBuddyChat(null, new ShowBuddyChatEventArgs(chatSession, activate));
		}

		public static void OnSoundNewMessage(IChatSession chatSession, bool whenWindowFocused)
		{
			if (SoundNewMessage != null)
				SoundNewMessage(null, new SoundNewMessageEventArgs(chatSession, whenWindowFocused));
		}

		public static void OnShowBuddyAuthorization(BelbeTia.Presence.Message message, bool activate)
		{
			if (ShowBuddyAuthorization != null)
				ShowBuddyAuthorization(null, new ShowBuddyAuthorizationEventArgs(message, activate));
		}

		public delegate void ShowRequestComradeEventHandler(object sender, ShowRequestComradeEventArgs e);

		public delegate void ShowPlayerInfoEventHandler(object sender, ShowPlayerInfoEventArgs e);

		public class ShowRequestComradeEventArgs : System.EventArgs
		{
			public ShowRequestComradeEventArgs(int id)
			{
				ID = id;
			}

			/// <summary>
			/// The profile to ask to become a buddy.
			/// </summary>
			public int ID { get; private set; }
		}

		public class ShowPlayerInfoEventArgs : System.EventArgs
		{
			public ShowPlayerInfoEventArgs(int profileId)
			{
				ProfileId = profileId;
			}

			public int ProfileId { get; private set; }
		}

		/// <summary>
		/// Let the user send a buddy request to a player.
		/// </summary>
		public static event ShowRequestComradeEventHandler ShowRequestComrade;

		/// <summary>
		/// Show a player's profile.
		/// </summary>
		public static event ShowPlayerInfoEventHandler ShowPlayerInfo;

		public static void OnShowRequestComrade(int id)
		{
			if (ShowRequestComrade != null)
				ShowRequestComrade(null, new ShowRequestComradeEventArgs(id));
		}

		public static void OnShowPlayerInfo(int profileId)
		{
			if (ShowPlayerInfo != null)
				ShowPlayerInfo(null, new ShowPlayerInfoEventArgs(profileId));
		}
		#endregion

		#region Games
		public delegate void ShowGamesEventHandler(object sender, ShowGamesEventArgs e);

		public delegate void PatchNoticeActionEventHandler(object sender, PatchNoticeActionEventArgs e);

		public delegate void ShowServiceNotInstalledEventHandler(object sender, ShowServiceNotInstalledEventArgs e);

		public class PatchNoticeActionEventArgs : EventArgs
		{
			public PatchNoticeActionEventArgs(BelbeTia.Services.Service service)
			{
				Service = service;
			}

			/// <summary>
			/// The game whose patch the user wants.
			/// </summary>
			public BelbeTia.Services.Service Service { get; private set; }
		}

		public class ShowServiceNotInstalledEventArgs : EventArgs
		{
			public ShowServiceNotInstalledEventArgs(BelbeTia.Services.Service service)
			{
				Service = service;
			}

			public BelbeTia.Services.Service Service { get; private set; }
		}

		/// <summary>
		/// The user acted on a game's patch alert: get or apply the patch.
		/// </summary>
		public static event PatchNoticeActionEventHandler PatchNoticeAction;

		/// <summary>
		/// The user asked for a game that is not installed.
		/// </summary>
		public static event ShowServiceNotInstalledEventHandler ShowServiceNotInstalled;

		public static void OnPatchNoticeAction(BelbeTia.Services.Service service)
		{
			if (PatchNoticeAction != null)
				PatchNoticeAction(null, new PatchNoticeActionEventArgs(service));
		}

		public static void OnShowServiceNotInstalled(BelbeTia.Services.Service service)
		{
			if (ShowServiceNotInstalled != null)
				ShowServiceNotInstalled(null, new ShowServiceNotInstalledEventArgs(service));
		}

		public class ShowGamesEventArgs : EventArgs
		{
			public ShowGamesEventArgs(string name)
			{
				Name = name;
			}

			/// <summary>
			/// Which games list to show.
			/// </summary>
			public string Name { get; private set; }
		}

		/// <summary>
		/// Show a list of the games.
		/// </summary>
		public static event ShowGamesEventHandler ShowGames;

		public static void OnShowGames(string name)
		{
			if (ShowGames != null)
				ShowGames(null, new ShowGamesEventArgs(name));
		}

		/// <summary>
		/// A game's options or the games lists changed (raised with null arguments for the lists).
		/// </summary>
		public static event System.ComponentModel.PropertyChangedEventHandler ProfileServiceOptionChanged;

		public static void OnProfileServiceOptionChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (ProfileServiceOptionChanged != null)
				ProfileServiceOptionChanged(sender, e);
		}
		#endregion

		#region SmartMatch
		#endregion

		#region Library
		public delegate void ShowDownloadsEventHandler(object sender, EventArgs e);

		public delegate void ShowFilesEventHandler(object sender, EventArgs e);

		public delegate void DownloadStateChangedEvent(object sender, DownloadStateEventArgs e);

		public delegate void InstallFailedEvent(object sender, InstallFailedEventArgs e);

		public class DownloadStateEventArgs : EventArgs
		{
			public DownloadStateEventArgs(BelbeTia.Downloader.Record record)
			{
				Record = record;
			}

			public BelbeTia.Downloader.Record Record { get; private set; }
		}

		public class InstallFailedEventArgs : EventArgs
		{
			public InstallFailedEventArgs(string title)
			{
				Title = title;
			}

			/// <summary>
			/// The game that was not installed.
			/// </summary>
			public string Title { get; private set; }
		}

		/// <summary>
		/// The download the downloads list is to select; 0 for none.
		/// </summary>
		public static int SelectedFileID { get; set; }

		/// <summary>
		/// Show the downloads, with SelectedFileID selected.
		/// </summary>
		public static event ShowDownloadsEventHandler ShowDownloads;

		/// <summary>
		/// Show the user's files.
		/// </summary>
		public static event ShowFilesEventHandler ShowFiles;

		/// <summary>
		/// A download changed its state.
		/// </summary>
		public static event DownloadStateChangedEvent DownloadStateChanged;

		/// <summary>
		/// An installer ended without the game being installed.
		/// </summary>
		public static event InstallFailedEvent InstallFailed;

		public static void OnShowDownloads(int fileId)
		{
			SelectedFileID = fileId;
			if (ShowDownloads != null)
				ShowDownloads(null, EventArgs.Empty);
		}

		public static void OnShowFiles()
		{
			if (ShowFiles != null)
				ShowFiles(null, EventArgs.Empty);
		}

		public static void OnDownloadStateChanged(BelbeTia.Downloader.Record record)
		{
			if (DownloadStateChanged != null)
				DownloadStateChanged(null, new DownloadStateEventArgs(record));
		}

		public static void OnInstallFailed(string title)
		{
			if (InstallFailed != null)
				InstallFailed(null, new InstallFailedEventArgs(title));
		}
		#endregion

		#region Start-up

		public delegate void ShowNoticeEventHandler(object sender, ShowNoticeEventArgs e);

		public class ShowNoticeEventArgs : EventArgs
		{
			public ShowNoticeEventArgs(INotice notice)
			{
				Notice = notice;
			}

			public INotice Notice { get; private set; }
		}

		/// <summary>
		/// A notice asks to be shown to the user.
		/// </summary>
		public static event ShowNoticeEventHandler ShowNotice;

		public static void OnShowNotice(INotice notice)
		{
			if (ShowNotice != null)
				ShowNotice(null, new ShowNoticeEventArgs(notice));
		}

		#endregion

		#region Application

		public delegate void ShowMainWindowEventHandler(object sender, ShowMainWindowEventArgs e);

		public delegate void LogOffPromptEventHandler(object sender, LogOffPromptEventArgs e);

		public delegate void SwitchLoginEventHandler(object sender, SwitchLoginEventArgs e);

		public delegate void ShowUpdateCheckEventHandler(object sender, ShowUpdateCheckEventArgs e);

		public delegate void ShowUIEventHandler(object sender, ShowUIEventArgs e);

		/// <summary>
		/// The screens that ShowUI opens.
		/// </summary>
		public enum UIScreen
		{
			WhatsNew,
			Search,
			BuddySync,
			Toaster,
			EULAWindow,
			Home,
			FindGames,
			RecordDeleteFailed,
			CannotRunGameWhilePatching,
			/// <summary>The game's licence to accept before it installs (the same window as EULAWindow).</summary>
			ShowGameEULA
		}

		public class ShowMainWindowEventArgs : EventArgs
		{
			public ShowMainWindowEventArgs(bool notice)
			{
				Notice = notice;
			}

			/// <summary>
			/// Also act on the newest notice not yet seen.
			/// </summary>
			public bool Notice { get; private set; }
		}

		public class LogOffPromptEventArgs : EventArgs
		{
			/// <summary>
			/// Set by a handler to keep the user signed in.
			/// </summary>
			public bool Cancel { get; set; }
		}

		public class SwitchLoginEventArgs : EventArgs
		{
			public SwitchLoginEventArgs(bool connected)
			{
				Connected = connected;
			}

			/// <summary>
			/// Someone was signed in before the switch.
			/// </summary>
			public bool Connected { get; private set; }
		}

		public class ShowUpdateCheckEventArgs : EventArgs
		{
			public ShowUpdateCheckEventArgs(bool force)
			{
				Force = force;
			}

			/// <summary>
			/// The user asked for it: bring the window to the front.
			/// </summary>
			public bool Force { get; private set; }
		}

		public class ShowUIEventArgs : EventArgs
		{
			public ShowUIEventArgs(UIScreen screen, object dataContext)
			{
				UIScreen = screen;
				DataContext = dataContext;
			}

			public UIScreen UIScreen { get; private set; }

			/// <summary>
			/// What the screen shows, e.g. the Record of RecordDeleteFailed.
			/// </summary>
			public object DataContext { get; private set; }
		}

		/// <summary>
		/// Show, restore and activate the main window.
		/// </summary>
		public static event ShowMainWindowEventHandler ShowMainWindow;

		/// <summary>
		/// Close the windows: the program ends.
		/// </summary>
		public static event EventHandler ExitApplication;

		/// <summary>
		/// The user is about to be signed out: a handler may ask him and cancel.
		/// </summary>
		public static event LogOffPromptEventHandler LogOffPrompt;

		/// <summary>
		/// The user was signed out so that the account the command line names signs in
		/// (ApplicationState.CommandLine).
		/// </summary>
		public static event SwitchLoginEventHandler SwitchLogin;

		/// <summary>
		/// Show the application update window.
		/// </summary>
		public static event ShowUpdateCheckEventHandler ShowUpdateCheck;

		/// <summary>
		/// Show one of the screens of UIScreen.
		/// </summary>
		public static event ShowUIEventHandler ShowUI;

		public static void OnShowMainWindow(bool notice)
		{
			if (ShowMainWindow != null)
				ShowMainWindow(null, new ShowMainWindowEventArgs(notice));
		}

		public static void OnExitApplication()
		{
			if (ExitApplication != null)
				ExitApplication(null, EventArgs.Empty);
		}

		/// <summary>
		/// False when a handler cancelled.
		/// </summary>
		public static bool OnLogOffPrompt()
		{
			LogOffPromptEventArgs e = new LogOffPromptEventArgs();
			if (LogOffPrompt != null)
				LogOffPrompt(null, e);
			return !e.Cancel;
		}

		public static void OnSwitchLogin(bool connected)
		{
			if (SwitchLogin != null)
				SwitchLogin(null, new SwitchLoginEventArgs(connected));
		}

		public static void OnShowUpdateCheck(bool force)
		{
			if (ShowUpdateCheck != null)
				ShowUpdateCheck(null, new ShowUpdateCheckEventArgs(force));
		}

		public static void OnShowUI(UIScreen screen, object dataContext)
		{
			if (ShowUI != null)
				ShowUI(null, new ShowUIEventArgs(screen, dataContext));
		}

		#endregion
	}
}
