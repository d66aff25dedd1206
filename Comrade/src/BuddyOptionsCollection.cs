using System.Collections;
using System.Collections.Generic;

namespace Comrade
{
	/// <summary>
	/// The chat window options of each buddy, by profile ID; a buddy not seen before gets the
	/// defaults. The profile options are saved with these.
	/// </summary>
	public class BuddyOptionsCollection : IEnumerable<ProfileBuddyOptions>
	{
		private readonly Dictionary<int, ProfileBuddyOptions> _items = new Dictionary<int, ProfileBuddyOptions>();

		public ProfileBuddyOptions this[int id]
		{
			get
			{
				ProfileBuddyOptions options;
				if (!_items.TryGetValue(id, out options))
				{
					options = new ProfileBuddyOptions();
					options.ID = id;
					_items.Add(id, options);
				}
				return options;
			}
		}

		public void Add(ProfileBuddyOptions options)
		{
			_items[options.ID] = options;
		}

		public IEnumerator<ProfileBuddyOptions> GetEnumerator()
		{
			return _items.Values.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
