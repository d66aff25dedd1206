using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using BelbeTia.GOA;

namespace BelbeTia.Presence
{
	/// <summary>
	/// The connection to the presence server: sign-in, the buddy list, statuses, buddy requests,
	/// messages and profiles. Each call asks the server at once; what others do reaches this side
	/// when Think is called, and every event is raised on the thread that called.
	/// </summary>
	/// <remarks>
	/// The server is named by the setting "Connection.Server". Requests are "command?s=session&amp;..."
	/// and answers are lines of tab-separated, URL-escaped fields whose first field says what the
	/// line is: "profile", "buddy", "delbuddy", "request" or "message".
	/// </remarks>
	public class Connection
	{
		private readonly string _server;
		private readonly ProfileCollection _profiles = new ProfileCollection();
		private readonly BuddyCollection _buddies = new BuddyCollection();
		private ConnectionState _state = ConnectionState.Uninitialized;
		private DisconnectReason _disconnectReason;
		private string _login;
		private string _password;
		private string _session;
		private string _ticket;
		private int _connectedUserID;
		private Profile _connectedProfile;
		private GPStatus _status;
		private string _statusString = String.Empty;
		private string _locationString = String.Empty;
		private string _lastError;
		private bool _dropped;
		private OperationProfileBuddyList _profileBuddyList;

		/// <summary>
		/// A connection to the server the program's settings name.
		/// </summary>
		public Connection()
			: this(ConfigurationSettings.AppSettings["Connection.Server"])
		{
		}

		public Connection(string server)
		{
			_server = server.EndsWith("/") ? server : server + "/";
		}

		#region Events

		public event EventHandler StateChanged;

		/// <summary>
		/// The connected player's status, or a buddy's, changed.
		/// </summary>
		public event EventHandler StatusChanged;

		/// <summary>
		/// A sign-in or a request failed; LastError says why.
		/// </summary>
		public event EventHandler Error;

		public event EventHandler<MessageEventArgs> MessageReceived;

		/// <summary>
		/// Another player asks to become a buddy; the message holds his text.
		/// </summary>
		public event EventHandler<MessageEventArgs> BuddyRequestReceived;

		public event EventHandler<OperationEventArgs> ProfileBuddyListStateChanged;

		#endregion

		#region Properties

		public ConnectionState State
		{
			get { return _state; }
		}

		public bool IsConnected
		{
			get { return _state == ConnectionState.Connected; }
		}

		public DisconnectReason DisconnectReason
		{
			get { return _disconnectReason; }
		}

		public string LastError
		{
			get { return _lastError; }
		}

		/// <summary>
		/// The signed-in player's profile; null when nobody is signed in. It stays through a drop.
		/// </summary>
		public Profile ConnectedProfile
		{
			get { return _connectedProfile; }
		}

		public int ConnectedUserID
		{
			get { return _connectedUserID; }
		}

		public ProfileCollection Profiles
		{
			get { return _profiles; }
		}

		public BuddyCollection Buddies
		{
			get { return _buddies; }
		}

		public GPStatus Status
		{
			get { return _status; }
		}

		public string StatusString
		{
			get { return _statusString; }
		}

		public string LocationString
		{
			get { return _locationString; }
		}

		public OperationState ProfileBuddyListState
		{
			get { return _profileBuddyList == null ? OperationState.None : OperationState.Running; }
		}

		#endregion

		#region Sign-in

		/// <summary>
		/// Signs in with an email or unique nick and a password. On failure the state is
		/// Disconnected, Error is raised and false returned.
		/// </summary>
		public bool Connect(string login, string password)
		{
			_login = login;
			_password = password;
			_session = null;
			SetState(ConnectionState.Connecting);
			List<string[]> rows = Query("login", "login", login, "password", password);
			if (rows == null || rows.Count == 0)
			{
				_disconnectReason = _dropped ? DisconnectReason.SocketError : DisconnectReason.LoginFailed;
				SetState(ConnectionState.Disconnected);
				OnEvent(Error);
				return false;
			}

			// login answers: session, profile ID, user ID, login ticket.
			_session = rows[0][0];
			_connectedUserID = int.Parse(rows[0][2]);
			_ticket = rows[0][3];
			_status = GPStatus.Online;
			_statusString = String.Empty;
			_locationString = String.Empty;
			_disconnectReason = DisconnectReason.None;
			_buddies.Clear();
			Dispatch(Request("profile", "id", rows[0][1]));
			_connectedProfile = GetProfile(int.Parse(rows[0][1]));
			Dispatch(Request("buddies"));
			SetState(ConnectionState.Connected);
			return true;
		}

		/// <summary>
		/// Signs in again with the last login, after a drop.
		/// </summary>
		public void Reconnect()
		{
			if (_login != null)
				Connect(_login, _password);
		}

		/// <summary>
		/// Signs out; the state ends Uninitialized.
		/// </summary>
		public void Disconnect()
		{
			if (_state == ConnectionState.Uninitialized)
				return;
			SetState(ConnectionState.Disconnecting);
			if (_session != null)
				Query("logout");
			_session = null;
			_connectedProfile = null;
			_buddies.Clear();
			_disconnectReason = DisconnectReason.LogOff;
			SetState(ConnectionState.Uninitialized);
		}

		/// <summary>
		/// The ticket that the web services take as proof of the sign-in.
		/// </summary>
		public string GetLoginTicket()
		{
			return _ticket;
		}

		/// <summary>
		/// Takes in what happened on the server since the last call. The program calls it often.
		/// </summary>
		public void Think()
		{
			if (_state == ConnectionState.Connected)
				Dispatch(Request("events"));
		}

		#endregion

		#region Status

		/// <summary>
		/// Sets the connected player's status, its text and his location string.
		/// </summary>
		public void SetStatus(GPStatus status, string statusString, string locationString)
		{
			if (Request("status", "status", ((int)status).ToString(), "text", statusString, "location", locationString) == null)
				return;
			_status = status;
			_statusString = statusString ?? String.Empty;
			_locationString = locationString ?? String.Empty;
			OnEvent(StatusChanged);
		}

		public int BuddiesOnline()
		{
			int count = 0;
			foreach (Buddy buddy in _buddies)
			{
				if (buddy.Status != GPStatus.Offline)
					count++;
			}
			return count;
		}

		public int BuddiesWithStatus(GPStatus status)
		{
			int count = 0;
			foreach (Buddy buddy in _buddies)
			{
				if (buddy.Status == status)
					count++;
			}
			return count;
		}

		#endregion

		#region Buddies

		/// <summary>
		/// True for a buddy who has authorized the request.
		/// </summary>
		public bool IsBuddy(int id)
		{
			return _buddies.Contains(id) && !_buddies[id].Pending;
		}

		public bool IsPendingBuddy(int id)
		{
			return _buddies.Contains(id) && _buddies[id].Pending;
		}

		/// <summary>
		/// Asks a player to become a buddy; he stays a pending buddy until he answers.
		/// </summary>
		public void SendBuddyRequest(int id, string message)
		{
			Dispatch(Request("addbuddy", "id", id.ToString(), "text", message));
		}

		/// <summary>
		/// Accepts the request of a player, who becomes a buddy, and this player his.
		/// </summary>
		public void AuthorizeBuddyRequest(int id)
		{
			Dispatch(Request("authorize", "id", id.ToString()));
		}

		public void DenyBuddyRequest(int id)
		{
			Request("deny", "id", id.ToString());
		}

		/// <summary>
		/// Removes a buddy, from both buddy lists.
		/// </summary>
		public void DeleteBuddy(int id)
		{
			Dispatch(Request("delbuddy", "id", id.ToString()));
		}

		/// <summary>
		/// Blocks a player: his requests and messages no longer arrive.
		/// </summary>
		public void IgnoreProfile(int id)
		{
			Request("ignore", "id", id.ToString());
		}

		/// <summary>
		/// The profile IDs of the server's ambassadors.
		/// </summary>
		public List<int> GetBigBuddies()
		{
			return ReadIds(Request("bigbuddies"));
		}

		#endregion

		#region Messages

		public bool SendMessage(int to, string text)
		{
			return Request("message", "to", to.ToString(), "text", text) != null;
		}

		#endregion

		#region Profiles

		/// <summary>
		/// The profile with this ID, read from the server the first time it is asked for.
		/// </summary>
		public Profile GetProfile(int id)
		{
			if (!_profiles.Contains(id) && _session != null)
				Dispatch(Request("profile", "id", id.ToString()));
			if (!_profiles.Contains(id))
				_profiles.Add(new Profile(this, id));
			return _profiles[id];
		}

		/// <summary>
		/// The players whose unique nick, email or name holds the text.
		/// </summary>
		public List<Profile> SearchProfiles(string text)
		{
			return ReadProfiles(Request("search", "text", text));
		}

		/// <summary>
		/// The players who have the connected player as a buddy.
		/// </summary>
		public List<Profile> ReverseBuddies()
		{
			return ReadProfiles(Request("reverse"));
		}

		/// <summary>
		/// Lets others see what the mask names of the connected player's profile.
		/// </summary>
		public void SetInfoMask(GPPublicMask mask)
		{
			Dispatch(Request("setmask", "mask", ((int)mask).ToString()));
		}

		/// <summary>
		/// Fetches the buddy list a player shares; ProfileBuddyListStateChanged tells the result.
		/// </summary>
		public void ProfileBuddyList(int id)
		{
			OperationProfileBuddyList operation = new OperationProfileBuddyList(id);
			_profileBuddyList = operation;
			List<string[]> rows = Request("profilebuddies", "id", id.ToString());
			if (rows != null)
				operation.ProfileIds.AddRange(ReadIds(rows));
			operation.Complete(rows != null);
			_profileBuddyList = null;
			if (!operation.Cancelled && ProfileBuddyListStateChanged != null)
				ProfileBuddyListStateChanged(this, new OperationEventArgs(operation));
		}

		public OperationProfileBuddyList GetOperationProfileBuddyList()
		{
			return _profileBuddyList;
		}

		/// <summary>
		/// A player's profile data: buddy count, seconds connected, last time online (ticks) and
		/// installed games; null when it cannot be had.
		/// </summary>
		public string[] GetProfileData(int id)
		{
			List<string[]> rows = Request("profiledata", "id", id.ToString());
			return rows == null || rows.Count == 0 ? null : rows[0];
		}

		internal void UpdateProfile(Profile profile)
		{
			if (_session != null)
				Dispatch(Request("profile", "id", profile.ID.ToString()));
		}

		internal void SaveProfile(Profile profile)
		{
			string birth = profile.BirthYear == 0 ? String.Empty
				: String.Format("{0:0000}-{1:00}-{2:00}", profile.BirthYear, profile.BirthMonth, profile.BirthDay);
			Dispatch(Request("setprofile", "nick", profile.NickName, "firstname", profile.FirstName,
				"lastname", profile.LastName, "birth", birth, "country", profile.CountryCode, "zip", profile.ZipCode));
		}

		#endregion

		#region Buddy sync

		/// <summary>
		/// The players that the connected player's contacts on other messengers belong to, as
		/// rows of profile ID, messenger and name on it.
		/// </summary>
		internal List<string[]> GetBuddySync()
		{
			return Request("buddysync");
		}

		#endregion

		#region Server

		/// <summary>
		/// Sends a request; a failure raises Error, or drops the connection when the server is
		/// gone or no longer knows the session, and gives null.
		/// </summary>
		private List<string[]> Request(string command, params string[] args)
		{
			List<string[]> rows = Query(command, args);
			if (rows == null)
			{
				if (_dropped)
				{
					_session = null;
					_disconnectReason = DisconnectReason.SocketError;
					SetState(ConnectionState.Disconnected);
				}
				else
				{
					OnEvent(Error);
				}
			}
			return rows;
		}

		private List<string[]> Query(string command, params string[] args)
		{
			StringBuilder url = new StringBuilder(_server).Append(command)
				.Append("?s=").Append(Uri.EscapeDataString(_session ?? String.Empty));
			for (int i = 0; i + 1 < args.Length; i += 2)
				url.Append('&').Append(args[i]).Append('=').Append(Uri.EscapeDataString(args[i + 1] ?? String.Empty));

			_dropped = false;
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url.ToString());
			request.Timeout = 10000;
			try
			{
				using (WebResponse response = request.GetResponse())
					return Parse(response);
			}
			catch (WebException ex)
			{
				HttpWebResponse response = ex.Response as HttpWebResponse;
				_dropped = response == null || response.StatusCode == HttpStatusCode.Unauthorized;
				_lastError = ex.Message;
				if (response != null)
				{
					List<string[]> rows = Parse(response);
					if (rows.Count > 0)
						_lastError = rows[0][0];
				}
				return null;
			}
		}

		private static List<string[]> Parse(WebResponse response)
		{
			List<string[]> rows = new List<string[]>();
			using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
			{
				string line;
				while ((line = reader.ReadLine()) != null)
				{
					if (line.Length == 0)
						continue;
					string[] row = line.Split('\t');
					for (int i = 0; i < row.Length; i++)
						row[i] = Uri.UnescapeDataString(row[i]);
					rows.Add(row);
				}
			}
			return rows;
		}

		/// <summary>
		/// Takes in the lines of an answer.
		/// </summary>
		private void Dispatch(List<string[]> rows)
		{
			if (rows == null)
				return;
			bool statusChanged = false;
			foreach (string[] row in rows)
			{
				int id = int.Parse(row[1]);
				switch (row[0])
				{
					case "profile":
						ReadProfile(row);
						break;
					case "buddy":
						// buddy, ID, pending (0/1), status, status text, location
						if (!_buddies.Contains(id))
							_buddies.Add(new Buddy(this, id));
						_buddies[id].Update(row[2] == "1", (GPStatus)int.Parse(row[3]), row[4], row[5]);
						statusChanged = true;
						break;
					case "delbuddy":
						_buddies.Remove(id);
						statusChanged = true;
						break;
					case "request":
					case "message":
						// request or message, sender, time (ticks), text
						Message message = new Message(id, _connectedProfile.ID, row[3], new DateTime(long.Parse(row[2])));
						OnMessage(row[0] == "request" ? BuddyRequestReceived : MessageReceived, message);
						break;
				}
			}
			if (statusChanged)
				OnEvent(StatusChanged);
		}

		private Profile ReadProfile(string[] row)
		{
			int id = int.Parse(row[1]);
			if (_profiles.Contains(id))
			{
				_profiles[id].Update(row);
			}
			else
			{
				Profile profile = new Profile(this, id);
				profile.Update(row);
				_profiles.Add(profile);
			}
			return _profiles[id];
		}

		private List<Profile> ReadProfiles(List<string[]> rows)
		{
			List<Profile> profiles = new List<Profile>();
			if (rows != null)
			{
				foreach (string[] row in rows)
					profiles.Add(ReadProfile(row));
			}
			return profiles;
		}

		private static List<int> ReadIds(List<string[]> rows)
		{
			List<int> ids = new List<int>();
			if (rows != null)
			{
				foreach (string[] row in rows)
					ids.Add(int.Parse(row[0]));
			}
			return ids;
		}

		#endregion

		private void SetState(ConnectionState state)
		{
			if (_state == state)
				return;
			_state = state;
			OnEvent(StateChanged);
		}

		private void OnEvent(EventHandler handler)
		{
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		private void OnMessage(EventHandler<MessageEventArgs> handler, Message message)
		{
			if (handler != null)
				handler(this, new MessageEventArgs(message));
		}
	}
}
