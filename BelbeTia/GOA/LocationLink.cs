namespace BelbeTia.GOA
{
	/// <summary>
	/// What following a location leads to.
	/// </summary>
	public enum LocationLink
	{
		/// <summary>Nothing to follow.</summary>
		None,
		/// <summary>A game server that can be joined.</summary>
		Join,
		/// <summary>A server of a competitive service.</summary>
		CompetitiveService
	}
}
