namespace Comrade
{
	/// <summary>
	/// Where the program is between signing in and signing out.
	/// </summary>
	public enum ReadyState
	{
		Login,
		Connected,
		Ready,
		LoggingOff
	}
}
