using System;
using System.ComponentModel;
using System.IO;
using BelbeTia.Core;
using BelbeTia.GOA;

namespace BelbeTia.Presence
{
	/// <summary>
	/// A player's profile as the presence server tells it. The connected player edits his own by
	/// setting the properties and calling SaveToServer.
	/// </summary>
	public class Profile : INotifyPropertyChanged
	{
		private readonly Connection _connection;
		private readonly int _id;
		private string _uniqueNick = String.Empty;
		private string _nickName = String.Empty;
		private string _email = String.Empty;
		private string _firstName = String.Empty;
		private string _lastName = String.Empty;
		private int _birthYear;
		private int _birthMonth;
		private int _birthDay;
		private string _countryCode = String.Empty;
		private string _zipCode = String.Empty;
		private GPPublicMask _publicMask;

		internal Profile(Connection connection, int id)
		{
			_connection = connection;
			_id = id;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public int ID
		{
			get { return _id; }
		}

		/// <summary>
		/// The connection this profile came from.
		/// </summary>
		public Connection Connection
		{
			get { return _connection; }
		}

		public string UniqueNick
		{
			get { return _uniqueNick; }
		}

		public string Email
		{
			get { return _email; }
		}

		public string NickName
		{
			get { return _nickName; }
			set { Set(ref _nickName, value, "NickName"); }
		}

		public string FirstName
		{
			get { return _firstName; }
			set { Set(ref _firstName, value, "FirstName"); }
		}

		public string LastName
		{
			get { return _lastName; }
			set { Set(ref _lastName, value, "LastName"); }
		}

		public string FullName
		{
			get { return (_firstName + " " + _lastName).Trim(); }
		}

		/// <summary>
		/// The birth date's parts; 0 where it is not known.
		/// </summary>
		public int BirthYear
		{
			get { return _birthYear; }
			set { Set(ref _birthYear, value, "BirthYear"); }
		}

		public int BirthMonth
		{
			get { return _birthMonth; }
			set { Set(ref _birthMonth, value, "BirthMonth"); }
		}

		public int BirthDay
		{
			get { return _birthDay; }
			set { Set(ref _birthDay, value, "BirthDay"); }
		}

		public string CountryCode
		{
			get { return _countryCode; }
			set { Set(ref _countryCode, value, "CountryCode"); }
		}

		public string ZipCode
		{
			get { return _zipCode; }
			set { Set(ref _zipCode, value, "ZipCode"); }
		}

		/// <summary>
		/// What the player lets others see; the connected player changes it with
		/// Connection.SetInfoMask.
		/// </summary>
		public GPPublicMask PublicMask
		{
			get { return _publicMask; }
		}

		/// <summary>
		/// The folder of this profile's own files, under Information.DataRoot; made when first asked.
		/// </summary>
		public string DataRoot
		{
			get
			{
				string path = Path.Combine(Information.DataRoot, _id.ToString());
				Directory.CreateDirectory(path);
				return path;
			}
		}

		/// <summary>
		/// Reads the profile from the server again.
		/// </summary>
		public void UpdateFromServer()
		{
			_connection.UpdateProfile(this);
		}

		/// <summary>
		/// Sends the edited fields of the connected player's own profile to the server.
		/// </summary>
		public void SaveToServer()
		{
			_connection.SaveProfile(this);
		}

		/// <summary>
		/// Takes the fields of a "profile" row of the server: id, unique nick, nick, email, first
		/// name, last name, birth date (yyyy-mm-dd), country, zip code, public mask.
		/// </summary>
		internal void Update(string[] row)
		{
			_uniqueNick = row[2];
			_nickName = row[3];
			_email = row[4];
			_firstName = row[5];
			_lastName = row[6];
			string[] date = row[7].Split('-');
			_birthYear = date.Length == 3 ? int.Parse(date[0]) : 0;
			_birthMonth = date.Length == 3 ? int.Parse(date[1]) : 0;
			_birthDay = date.Length == 3 ? int.Parse(date[2]) : 0;
			_countryCode = row[8];
			_zipCode = row[9];
			_publicMask = (GPPublicMask)int.Parse(row[10]);
			// An empty name tells listeners that every property may have changed.
			OnPropertyChanged(String.Empty);
		}

		private void Set<T>(ref T field, T value, string name)
		{
			if (Equals(field, value))
				return;
			field = value;
			OnPropertyChanged(name);
		}

		private void OnPropertyChanged(string name)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(name));
		}
	}
}
