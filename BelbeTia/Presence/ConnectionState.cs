namespace BelbeTia.Presence
{
	/// <summary>
	/// Where a Connection is in its life: Uninitialized before the first sign-in and after a
	/// sign-out, Disconnected after a failed sign-in or a drop.
	/// </summary>
	public enum ConnectionState
	{
		Uninitialized,
		Connecting,
		Connected,
		Disconnecting,
		Disconnected
	}
}
