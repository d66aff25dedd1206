using System.Collections;
using System.Collections.Generic;

using BelbeTia.Services;

namespace Comrade
{
	/// <summary>
	/// The options of each game, by its service; a game not seen before gets the defaults. The
	/// profile options are saved with these.
	/// </summary>
	public class ServiceOptionsCollection : IEnumerable<ProfileServiceOptions>
	{
		private readonly Dictionary<int, ProfileServiceOptions> _items = new Dictionary<int, ProfileServiceOptions>();

		public ProfileServiceOptions this[Service service]
		{
			get
			{
				ProfileServiceOptions options;
				if (!_items.TryGetValue(service.ID, out options))
				{
					options = new ProfileServiceOptions();
					options.ServiceID = service.ID;
					_items.Add(service.ID, options);
				}
				return options;
			}
		}

		public ProfileServiceOptions Find(Service service)
		{
			return this[service];
		}

		public void Add(ProfileServiceOptions options)
		{
			_items[options.ServiceID] = options;
		}

		public IEnumerator<ProfileServiceOptions> GetEnumerator()
		{
			return _items.Values.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
