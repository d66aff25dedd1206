namespace Comrade.Functions
{
	/// <summary>
	/// How a game is started.
	/// </summary>
	public static class XBox
	{
		public enum Preferences
		{
			/// <summary>
			/// The game's own way, with nothing asked of the user.
			/// </summary>
			Acedia
		}
	}
}
