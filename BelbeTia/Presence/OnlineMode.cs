namespace BelbeTia.Presence
{
	/// <summary>
	/// The online mode a player chooses and others see.
	/// </summary>
	public enum OnlineMode
	{
		Unknown,
		Offline,
		Online,
		Available,
		Away,
		Playing
	}
}
