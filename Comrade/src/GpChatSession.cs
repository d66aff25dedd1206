/*
 * Runs one chat between the owner and the players attached to it, and keeps its history in a text
 * file. The file is named after the first attached player, the primary, and sits in the owner's
 * data folder. Attaching the first player loads that file into History. SendMessage adds the
 * owner's sent messages to Messages, and Close writes History and Messages back to the file.
 * OwnerID must be set before the first Attach because the file path depends on it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using BelbeTia.Presence;

namespace Comrade
{
	/// <summary>
	/// A one-to-one chat through the presence connection. Its history is kept in a file of the
	/// owner's data folder, one message a line.
	/// </summary>
	public class GpChatSession : IChatSession
	{
		private int _ownerID;
		/// <summary>
		/// Stays -1 until the first Attach. Close uses that value to write nothing for a session
		/// that never had a player.
		/// </summary>
		private int _primaryID = -1;
		private readonly List<Person> _participants = new List<Person>();
		private readonly ObservableCollection<Message> _messages = new ObservableCollection<Message>();
		private readonly ObservableCollection<Message> _history = new ObservableCollection<Message>();

		public int OwnerID
		{
			get { return _ownerID; }
			set { _ownerID = value; }
		}

		public int PrimaryID
		{
			get { return _primaryID; }
		}

		/// <summary>
		/// The unique nick of the player chatted with.
		/// </summary>
		public string Title
		{
			get
			{
				if (_participants.Count == 0 || _participants[0].Profile == null)
					return String.Empty;
				return _participants[0].Profile.UniqueNick;
			}
		}

		public IList<Person> Participants
		{
			get { return _participants; }
		}

		public ObservableCollection<Message> Messages
		{
			get { return _messages; }
		}

		public ObservableCollection<Message> History
		{
			get { return _history; }
		}

		public bool CanSendMessage
		{
			get { return ApplicationState.Instance.Connection.IsConnected; }
		}

		public bool SendMessage(string text)
		{
			// The message is kept locally only after the connection accepts it; a failed send
			// returns false and adds nothing.
			if (!CanSendMessage || !ApplicationState.Instance.Connection.SendMessage(_primaryID, text))
				return false;
			Message message = new Message(_ownerID, _primaryID, text, DateTime.Now);
			// The owner's own message counts as read.
			message.Read = true;
			_messages.Add(message);
			return true;
		}

		public void PurgeHistory()
		{
			_history.Clear();
			_messages.Clear();
			// File.Delete does not throw when the file is absent.
			File.Delete(HistoryFile);
		}

		public bool IsAttached(int id)
		{
			return _participants.Exists(p => p.ID == id);
		}

		/// <summary>
		/// Adds a player; the first one's history with the owner is read.
		/// </summary>
		public void Attach(int id)
		{
			// Attaching a player twice does nothing.
			if (IsAttached(id))
				return;
			// Only the first player sets the primary ID and so the history file. Later players are
			// only added to the list.
			if (_participants.Count == 0)
			{
				_primaryID = id;
				if (File.Exists(HistoryFile))
				{
					foreach (string line in File.ReadAllLines(HistoryFile))
					{
						// from, to, time (ticks), escaped text
						string[] row = line.Split('\t');
						// The fields are in the order Line writes them, so the time (row[2]) comes
						// before the text (row[3]).
						Message message = new Message(int.Parse(row[0]), int.Parse(row[1]), Uri.UnescapeDataString(row[3]), new DateTime(long.Parse(row[2])));
						message.Read = true;
						_history.Add(message);
					}
				}
			}
			_participants.Add(ApplicationState.Instance.PeopleManager.GetPerson(id));
		}

		public void Close()
		{
			if (_primaryID == -1)
				return;
			List<string> lines = new List<string>();
			foreach (Message message in _history)
				lines.Add(Line(message));
			foreach (Message message in _messages)
				lines.Add(Line(message));
			// History is written before this session's messages, keeping oldest first. The next
			// Attach then loads everything back as History.
			File.WriteAllLines(HistoryFile, lines.ToArray());
		}

		private string HistoryFile
		{
			// For example, owner data folder D and primary 42 give D\chat-42.txt.
			get { return Path.Combine(ApplicationState.Instance.Connection.GetProfile(_ownerID).DataRoot, "chat-" + _primaryID + ".txt"); }
		}

		private static string Line(Message message)
		{
			// The text is URL-escaped so that a tab or line break in a message cannot split the
			// line. For example, "a<tab>b" is stored as "a%09b".
			return String.Join("\t", message.From.ToString(), message.To.ToString(), message.Time.Ticks.ToString(), Uri.EscapeDataString(message.Text));
		}
	}
}
