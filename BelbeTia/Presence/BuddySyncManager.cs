using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace BelbeTia.Presence
{
	/// <summary>
	/// Buddy sync: which of the connected player's contacts on other messengers are players here.
	/// The server answers the matches; which ones the user has seen is kept in his data folder.
	/// </summary>
	public class BuddySyncManager
	{
		private readonly Connection _connection;
		private readonly ObservableCollection<BuddySyncData> _items = new ObservableCollection<BuddySyncData>();

		public BuddySyncManager(Connection connection)
		{
			_connection = connection;
		}

		public ObservableCollection<BuddySyncData> Items
		{
			get { return _items; }
		}

		/// <summary>
		/// Asks the server for the matches again.
		/// </summary>
		public void Load()
		{
			List<string> seen = new List<string>();
			if (File.Exists(FileName))
				seen.AddRange(File.ReadAllLines(FileName));
			List<string[]> rows = _connection.GetBuddySync();
			if (rows == null)
				return;
			_items.Clear();
			foreach (string[] row in rows)
			{
				BuddySyncData data = new BuddySyncData(int.Parse(row[0]), row[1], row[2]);
				data.Processed = seen.Contains(Key(data));
				_items.Add(data);
			}
		}

		/// <summary>
		/// Remembers the matches the user has seen.
		/// </summary>
		public void Save()
		{
			List<string> seen = new List<string>();
			foreach (BuddySyncData data in _items)
			{
				if (data.Processed)
					seen.Add(Key(data));
			}
			File.WriteAllLines(FileName, seen.ToArray());
		}

		private string FileName
		{
			get { return Path.Combine(_connection.ConnectedProfile.DataRoot, "buddysync.txt"); }
		}

		private static string Key(BuddySyncData data)
		{
			return String.Join("\t", data.ProfileID.ToString(), data.IMService, data.IMName);
		}
	}
}
