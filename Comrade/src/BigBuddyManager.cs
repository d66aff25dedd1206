using System.Collections.Generic;
using BelbeTia.Presence;

namespace Comrade
{
	/// <summary>
	/// The ambassadors ("big buddies") of the network, whom any player may chat with.
	/// </summary>
	public class BigBuddyManager
	{
		private readonly List<int> _bigBuddies;

		/// <summary>
		/// Asks the server for the ambassadors.
		/// </summary>
		public BigBuddyManager(Connection connection)
		{
			_bigBuddies = connection.GetBigBuddies();
		}

		/// <summary>
		/// The ambassadors' profile IDs.
		/// </summary>
		public List<int> BigBuddies
		{
			get { return _bigBuddies; }
		}
	}
}
