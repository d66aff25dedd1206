using System.ComponentModel;

using Comrade.Reactions;

namespace Comrade
{
	/// <summary>
	/// The signed-in player's options for one game; a change is told to the windows
	/// (UIEvents.ProfileServiceOptionChanged).
	/// </summary>
	public class ProfileServiceOptions : INotifyPropertyChanged
	{
		private string _lastQueryString;
		private bool _autoPatch = true;
		private NoticeRecord _patchNotice = new NoticeRecord();

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// The unique name of the game's service.
		/// </summary>
		public string UniqueName { get; set; }

		/// <summary>
		/// The game's last SmartMatch search.
		/// </summary>
		public string LastQueryString
		{
			get { return _lastQueryString; }
			set
			{
				_lastQueryString = value;
				OnPropertyChanged("LastQueryString");
			}
		}

		/// <summary>
		/// The game's patches download by themselves.
		/// </summary>
		public bool AutoPatch
		{
			get { return _autoPatch; }
			set
			{
				_autoPatch = value;
				OnPropertyChanged("AutoPatch");
			}
		}

		/// <summary>
		/// What the player did with the game's patch notice (Data: the patch's version).
		/// </summary>
		public NoticeRecord PatchNotice
		{
			get { return _patchNotice; }
			set
			{
				_patchNotice = value;
				OnPropertyChanged("PatchNotice");
			}
		}

		private void OnPropertyChanged(string name)
		{
			PropertyChangedEventArgs e = new PropertyChangedEventArgs(name);
			if (PropertyChanged != null)
				PropertyChanged(this, e);
			UIEvents.OnProfileServiceOptionChanged(this, e);
		}
	}
}
