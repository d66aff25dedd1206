/*
 * Keeps one chat window per chat session. ShowWindow reuses the window that FindWindow finds for
 * the session, or creates, registers and shows a new one. The Closed handler unregisters a window
 * and closes its session, so closing a window always ends that session. All windows live in one
 * list, which FindWindow searches and CloseAllWindows drains.
 */
using System;
using System.Linq;
using System.Windows;

using Comrade;
using BelbeTia.GOA;
using BelbeTia.Presence;
using BelbeTia.Controls.WPF;

using Comrade.UI.WPF;

namespace Comrade.UI.WPF
{
	class ChatWindowManager
	{
		ChatWindowList _chatWindows;

		public ChatWindowManager()
		{
			_chatWindows = new ChatWindowList();
		}

		public void CloseAllWindows()
		{
			// The list is copied first because each Close raises Closed, and that handler removes
			// the window from _chatWindows while the loop is still running.
			var windows = new System.Collections.Generic.List<ChatWindow>(_chatWindows);
			foreach(var window in windows)
				window.Close();
		}

		public void ShowWindow(IChatSession chatSession, bool activate)
		{
			ChatWindow window = FindWindow(chatSession);

			if(window == null)
			{
				window = new ChatWindow(chatSession);

				window.Closed += OnWindowClosed;

				_chatWindows.Add(window);

				WpfHelper.ShowBehindGameOrMakeTopWindow(window);
			}

			if(activate)
				WpfHelper.RestoreAndActivate(window);
		}

		private void OnWindowClosed(object sender, EventArgs e)
		{
			ChatWindow window = sender as ChatWindow;
			if(window != null)
			{
				window.Closed -= OnWindowClosed;
				_chatWindows.Remove(window);

				ApplicationState.Instance.ChatSessionManager.CloseChatSession(window.ChatSession);
			}
		}

		public ChatWindow FindWindow(IChatSession chatSession)
		{
			return _chatWindows.FirstOrDefault(window => window.ChatSession == chatSession);
		}

		public void SoundNewMessage(IChatSession chatSession, bool whenWindowFocused)
		{
			ChatWindow window = FindWindow(chatSession);
			// The sound plays unless this session's window is the active one; whenWindowFocused
			// forces it to play even then.
			if(window == null || !window.IsActive || whenWindowFocused)
				ApplicationState.Instance.PlaySound("buddy_message");
		}
	}
}
