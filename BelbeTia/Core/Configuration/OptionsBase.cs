using System.ComponentModel;

namespace BelbeTia.Core.Configuration
{
	/// <summary>
	/// The base of a set of options: tells listeners which option changed.
	/// </summary>
	public abstract class OptionsBase : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(string name)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(name));
		}
	}
}
