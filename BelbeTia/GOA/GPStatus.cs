namespace BelbeTia.GOA
{
	/// <summary>
	/// A player's status on the presence server, as it goes over the wire.
	/// </summary>
	public enum GPStatus
	{
		Offline = 0,
		Online = 1,
		Playing = 2,
		Staging = 3,
		Chatting = 4,
		Away = 5
	}
}
