namespace Comrade
{
	/// <summary>
	/// Where the program is between signing in and signing out.
	/// </summary>
	public enum ReadyState
	{
		/// <summary>Nobody is signed in: the login screen shows.</summary>
		Login,
		/// <summary>Signed in; the buddy list is set up and the player's options and downloads are loading.</summary>
		Connected,
		/// <summary>Signed in and loaded: the main window shows.</summary>
		Ready,
		/// <summary>Signing out.</summary>
		LoggingOff
	}
}
