using System.ComponentModel;

namespace BelbeTia.Core
{
	/// <summary>
	/// Tells which property changed, with its old and new values.
	/// </summary>
	public class PropertyChangedInfoEventArgs : PropertyChangedEventArgs
	{
		private readonly object _oldValue;
		private readonly object _newValue;

		public PropertyChangedInfoEventArgs(string propertyName, object oldValue, object newValue)
			: base(propertyName)
		{
			_oldValue = oldValue;
			_newValue = newValue;
		}

		public object OldValue
		{
			get { return _oldValue; }
		}

		public object NewValue
		{
			get { return _newValue; }
		}
	}
}
