using System;

namespace BelbeTia.Core
{
	/// <summary>
	/// The text a later copy of the program handed to the running one.
	/// </summary>
	public class DataReceivedEventArgs : EventArgs
	{
		private readonly string _data;

		public DataReceivedEventArgs(string data)
		{
			_data = data;
		}

		public string Data
		{
			get { return _data; }
		}
	}
}
