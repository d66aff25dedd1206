namespace BelbeTia.Core.Diagnostics
{
	/// <summary>
	/// Holds the logging categories. Each value equals the System.Diagnostics.TraceLevel of the same
	/// meaning, so a level can be handed to code that takes a TraceLevel by a cast.
	/// </summary>
	public static class Logger
	{
		/// <summary>
		/// How much is logged: a message is written when its category is at or below the level.
		/// </summary>
		public enum Category
		{
			None = 0,
			Error = 1,
			Warning = 2,
			Info = 3,
			Verbose = 4,
		}
	}
}
