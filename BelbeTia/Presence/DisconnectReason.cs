namespace BelbeTia.Presence
{
	/// <summary>
	/// Why a Connection is not connected.
	/// </summary>
	public enum DisconnectReason
	{
		None,
		/// <summary>The user signed out.</summary>
		LogOff,
		/// <summary>The server refused the account or password.</summary>
		LoginFailed,
		/// <summary>The server could not be reached, or no longer knew the session.</summary>
		SocketError
	}
}
