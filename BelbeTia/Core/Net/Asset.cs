using System.ComponentModel;

namespace BelbeTia.Core.Net
{
	/// <summary>
	/// A file a player has on the network, such as his portrait: Location is where it is read
	/// from (a URL or a path), and a change of it is told.
	/// </summary>
	public class Asset : INotifyPropertyChanged
	{
		private string location;

		public event PropertyChangedEventHandler PropertyChanged;

		public string Location
		{
			get { return location; }
			set
			{
				if (location == value)
					return;
				location = value;
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("Location"));
			}
		}
	}
}
