using System.Collections.Generic;

namespace BelbeTia.Presence
{
	/// <summary>
	/// Fetches the buddy list that a player shares on his profile.
	/// </summary>
	public class OperationProfileBuddyList : Operation
	{
		private readonly int _profileId;
		private readonly List<int> _profileIds = new List<int>();

		internal OperationProfileBuddyList(int profileId)
		{
			_profileId = profileId;
		}

		/// <summary>
		/// The player whose buddy list this is.
		/// </summary>
		public int ProfileId
		{
			get { return _profileId; }
		}

		/// <summary>
		/// The profile IDs of his buddies, once Completed.
		/// </summary>
		public List<int> ProfileIds
		{
			get { return _profileIds; }
		}
	}
}
