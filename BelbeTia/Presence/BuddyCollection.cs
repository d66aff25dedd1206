using BelbeTia.Core.Collections;

namespace BelbeTia.Presence
{
	/// <summary>
	/// The connected player's buddies, looked up by profile ID.
	/// </summary>
	public class BuddyCollection : ObservableKeyedCollection<int, Buddy>
	{
		protected override int GetKeyForItem(Buddy item)
		{
			return item.ID;
		}
	}
}
