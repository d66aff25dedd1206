using System;
using System.ComponentModel;
using BelbeTia.GOA;

namespace BelbeTia.Presence
{
	/// <summary>
	/// An entry of the connected player's buddy list, with the buddy's status and location.
	/// </summary>
	public class Buddy : INotifyPropertyChanged
	{
		private readonly Connection _connection;
		private readonly int _id;
		private bool _pending;
		private GPStatus _status;
		private string _statusString = String.Empty;
		private Location _location;

		internal Buddy(Connection connection, int id)
		{
			_connection = connection;
			_id = id;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public int ID
		{
			get { return _id; }
		}

		public Profile Profile
		{
			get { return _connection.GetProfile(_id); }
		}

		/// <summary>
		/// True while the buddy has not yet authorized the request.
		/// </summary>
		public bool Pending
		{
			get { return _pending; }
		}

		public GPStatus Status
		{
			get { return _status; }
		}

		/// <summary>
		/// The text the buddy shows with his status.
		/// </summary>
		public string StatusString
		{
			get { return _statusString; }
		}

		/// <summary>
		/// Where the buddy is playing, or null.
		/// </summary>
		public Location Location
		{
			get { return _location; }
		}

		internal void Update(bool pending, GPStatus status, string statusString, string location)
		{
			if (_pending != pending)
			{
				_pending = pending;
				OnPropertyChanged("Pending");
			}
			if (_status != status)
			{
				_status = status;
				OnPropertyChanged("Status");
			}
			if (_statusString != statusString)
			{
				_statusString = statusString;
				OnPropertyChanged("StatusString");
			}
			if ((_location == null ? String.Empty : _location.LocationString) != location)
			{
				_location = Location.Create(location);
				OnPropertyChanged("Location");
			}
		}

		private void OnPropertyChanged(string name)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(name));
		}
	}
}
