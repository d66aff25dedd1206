namespace BelbeTia.Core.Diagnostics
{
	/// <summary>
	/// The level the log writes at (Log.LogLevel).
	/// </summary>
	public class LogLevel
	{
		private Logger.Category _level = Logger.Category.Warning;

		public Logger.Category Level
		{
			get { return _level; }
			set { _level = value; }
		}
	}
}
