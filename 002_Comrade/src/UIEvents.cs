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
		#endregion

		#region Games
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
		public delegate void ShowUIEventHandler(object sender, ShowUIEventArgs e);

		public delegate void InstallFailedEvent(object sender, InstallFailedEventArgs e);

		public delegate void PatchNoticeActionEventHandler(object sender, PatchNoticeActionEventArgs e);

		/// <summary>
		/// The screens that ShowUI opens.
		/// </summary>
		public enum UIScreen
		{
			EULAWindow,
			ShowGameEULA,
		}

		public class ShowUIEventArgs : EventArgs
		{
			public ShowUIEventArgs(UIScreen screen, object dataContext)
			{
				UIScreen = screen;
				DataContext = dataContext;
			}

			public UIScreen UIScreen { get; private set; }

			public object DataContext { get; private set; }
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

		public class PatchNoticeActionEventArgs : EventArgs
		{
			public PatchNoticeActionEventArgs(BelbeTia.Services.Service service)
			{
				Service = service;
			}

			public BelbeTia.Services.Service Service { get; private set; }
		}

		/// <summary>
		/// Show one of the screens of UIScreen, with its data.
		/// </summary>
		public static event ShowUIEventHandler ShowUI;

		/// <summary>
		/// A game's installer ended and the game is not installed.
		/// </summary>
		public static event InstallFailedEvent InstallFailed;

		/// <summary>
		/// The user acted on the patch notice of a game.
		/// </summary>
		public static event PatchNoticeActionEventHandler PatchNoticeAction;

		public static void OnShowUI(UIScreen screen, object dataContext)
		{
			if (ShowUI != null)
				ShowUI(null, new ShowUIEventArgs(screen, dataContext));
		}

		public static void OnInstallFailed(string title)
		{
			if (InstallFailed != null)
				InstallFailed(null, new InstallFailedEventArgs(title));
		}

		public static void OnPatchNoticeAction(BelbeTia.Services.Service service)
		{
			if (PatchNoticeAction != null)
				PatchNoticeAction(null, new PatchNoticeActionEventArgs(service));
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
	}
}
