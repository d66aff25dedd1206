using System;
using System.Collections.Generic;
using System.IO;
using BelbeTia.Core;
using BelbeTia.Services;

namespace Comrade.SmartMatch
{
	/// <summary>
	/// The signed-in user's favourite and recent servers of a game, kept as "scope.servers.xml" in
	/// the user's DataRoot.
	/// </summary>
	public class ProfileServers
	{
		private static readonly Dictionary<string, ProfileServers> loaded = new Dictionary<string, ProfileServers>();

		private readonly ServerRecordList favorites = new ServerRecordList();
		private readonly ServerRecordList recents = new ServerRecordList();
		private string fileName;

		public ServerRecordList Favorites
		{
			get { return favorites; }
		}

		/// <summary>
		/// The servers played on, the last one first.
		/// </summary>
		public ServerRecordList Recents
		{
			get { return recents; }
		}

		/// <summary>
		/// The lists of the service for the signed-in user, read from the file on first use.
		/// </summary>
		public static ProfileServers Get(Service service)
		{
			string fileName = Path.Combine(App.Connection.ConnectedProfile.DataRoot, service.Scope + ".servers.xml");
			lock (loaded)
			{
				ProfileServers servers;
				if (!loaded.TryGetValue(fileName, out servers))
				{
					servers = File.Exists(fileName) ? (ProfileServers)Serializer.XmlDeserialize(fileName, typeof(ProfileServers)) : new ProfileServers();
					servers.fileName = fileName;
					loaded[fileName] = servers;
				}
				return servers;
			}
		}

		public bool IsFavorite(string joinIPAndPort)
		{
			return favorites.Contains(joinIPAndPort);
		}

		public ServerRecord FindRecent(string joinIPAndPort)
		{
			return recents.Find(joinIPAndPort);
		}

		public void AddFavorite(string name, string joinIPAndPort)
		{
			if (!favorites.Contains(joinIPAndPort))
				favorites.Add(new ServerRecord(name, joinIPAndPort));
		}

		public void RemoveFavorite(string joinIPAndPort)
		{
			favorites.Remove(joinIPAndPort);
		}

		/// <summary>
		/// Counts a game played on the server now: its record moves to the top of the recents.
		/// </summary>
		public ServerRecord AddRecent(string name, string joinIPAndPort)
		{
			ServerRecord record = recents.Find(joinIPAndPort) ?? new ServerRecord(name, joinIPAndPort);
			recents.Remove(joinIPAndPort);
			record.Name = String.IsNullOrEmpty(name) ? record.Name : name;
			record.LastPlayed = DateTime.UtcNow;
			record.PlayCount++;
			recents.Insert(0, record);
			return record;
		}

		public void Save()
		{
			Serializer.XmlSerialize(fileName, this);
		}
	}
}
