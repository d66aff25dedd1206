using BelbeTia.Core.Collections;

namespace BelbeTia.Presence
{
	/// <summary>
	/// The profiles a connection has read, looked up by profile ID.
	/// </summary>
	public class ProfileCollection : ObservableKeyedCollection<int, Profile>
	{
		protected override int GetKeyForItem(Profile item)
		{
			return item.ID;
		}
	}
}
