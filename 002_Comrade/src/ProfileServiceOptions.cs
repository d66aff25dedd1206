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

		/// <summary>The game's service ID.</summary>
		public int ServiceID { get; set; }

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
		/// The game's patches are downloaded as soon as they are listed.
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
		/// Which patch the user saw or dismissed (its version in Data).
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
