using System.Collections.Generic;

using BelbeTia.Services;

namespace Comrade
{
	/// <summary>
	/// The options of the games, by service.
	/// </summary>
	public class ProfileServiceOptionsList : List<ProfileServiceOptions>
	{
		/// <summary>
		/// The game's options, made with their defaults when it has none yet.
		/// </summary>
		public ProfileServiceOptions this[Service service]
		{
			get
			{
				ProfileServiceOptions options = Find(service);
				if (options == null)
				{
					options = new ProfileServiceOptions();
					options.UniqueName = service.UniqueName;
					Add(options);
				}
				return options;
			}
		}

		/// <summary>
		/// The game's options, or null when it has none.
		/// </summary>
		public ProfileServiceOptions Find(Service service)
		{
			return Find(delegate(ProfileServiceOptions options) { return options.UniqueName == service.UniqueName; });
		}
	}
}
