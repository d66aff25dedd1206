namespace Comrade.MetaData
{
	using BelbeTia.Core.Collections;

	/// <summary>
	/// A hash of profile data, keyed by the ID.
	/// </summary>
	public class ProfileDataHash : ObservableKeyedCollection<int, ProfileData>
	{
		/// <summary>
		/// Gets the key for a given value.
		/// </summary>
		/// <param name="item">The item we wonder about.</param>
		/// <returns>The key.</returns>
		protected override int GetKeyForItem(ProfileData item)
		{
			// Items are keyed by their ID, so two entries with the same ID cannot coexist.
			return item.ID;
		}
	}
}
