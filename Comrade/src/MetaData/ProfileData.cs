using System;
using System.ComponentModel;

namespace Comrade.MetaData
{
	/// <summary>
	/// What the server knows of a player beyond his profile: his buddies, his time online and the
	/// games he shares.
	/// </summary>
	public class ProfileData : INotifyPropertyChanged
	{
		private readonly int _id;
		private int _buddyCount = -1;
		private long _connectedSeconds;
		private DateTime _lastTimeOnline = DateTime.MinValue;
		private string _installedGames = String.Empty;

		public ProfileData(int id)
		{
			_id = id;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public int ID
		{
			get { return _id; }
		}

		/// <summary>
		/// The number of buddies; -1 while not known.
		/// </summary>
		public int BuddyCount
		{
			get { return _buddyCount; }
		}

		/// <summary>
		/// The length of the player's present sign-in, or of his last one.
		/// </summary>
		public long ConnectedSeconds
		{
			get { return _connectedSeconds; }
		}

		/// <summary>
		/// DateTime.MinValue when the player has not been online.
		/// </summary>
		public DateTime LastTimeOnline
		{
			get { return _lastTimeOnline; }
		}

		/// <summary>
		/// The service IDs of the player's shared games, as "12|34".
		/// </summary>
		public string InstalledGames
		{
			get { return _installedGames; }
		}

		/// <summary>
		/// Takes the server's fields: buddy count, seconds connected, last time online (ticks), games.
		/// </summary>
		internal void Update(string[] fields)
		{
			_buddyCount = int.Parse(fields[0]);
			_connectedSeconds = long.Parse(fields[1]);
			_lastTimeOnline = new DateTime(long.Parse(fields[2]));
			_installedGames = fields[3];
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(String.Empty));
		}
	}
}
