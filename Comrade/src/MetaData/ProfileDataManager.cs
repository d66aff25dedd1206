using BelbeTia.Presence;

namespace Comrade.MetaData
{
	/// <summary>
	/// Players' profile data, read from the presence server and kept by profile ID.
	/// </summary>
	public class ProfileDataManager
	{
		private readonly Connection _connection;
		private readonly ProfileDataHash _profileData = new ProfileDataHash();

		public ProfileDataManager(Connection connection)
		{
			_connection = connection;
		}

		/// <summary>
		/// The data of a player; read from the server when not yet known, or when refresh is set.
		/// </summary>
		public ProfileData GetProfileData(int id, bool refresh)
		{
			bool known = _profileData.Contains(id);
			if (!known)
				_profileData.Add(new ProfileData(id));
			if (!known || refresh)
			{
				string[] fields = _connection.GetProfileData(id);
				if (fields != null)
					_profileData[id].Update(fields);
			}
			return _profileData[id];
		}
	}
}
