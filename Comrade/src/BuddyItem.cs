using System;
using System.ComponentModel;
using BelbeTia.Presence;

namespace Comrade
{
	/// <summary>
	/// A buddy in the buddy list; once Init has run it shows the unique nick of the profile.
	/// </summary>
	public class BuddyItem : Item
	{
		private Profile _profile;

		public BuddyItem()
		{
		}

		public BuddyItem(Profile profile)
		{
			_profile = profile;
			ID = profile.ID;
			Name = profile.UniqueNick;
		}

		public Profile Profile
		{
			get { return _profile; }
		}

		/// <summary>
		/// The connection's buddy of this ID, with his status and location; null when he is none.
		/// </summary>
		public Buddy Buddy
		{
			get { return ApplicationState.Instance.Connection.Buddies.Contains(ID) ? ApplicationState.Instance.Connection.Buddies[ID] : null; }
		}

		/// <summary>
		/// Reads the profile of ID from the connection and follows its changes.
		/// </summary>
		public override void Init()
		{
			Destroy();
			_profile = ApplicationState.Instance.Connection.GetProfile(ID);
			_profile.PropertyChanged += Profile_PropertyChanged;
			Profile_PropertyChanged(_profile, null);
		}

		public override void Destroy()
		{
			if (_profile != null)
				_profile.PropertyChanged -= Profile_PropertyChanged;
		}

		private void Profile_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// A profile the server has not told keeps the name the item was given.
			if (!String.IsNullOrEmpty(_profile.UniqueNick))
				Name = _profile.UniqueNick;
		}
	}
}
