namespace BelbeTia.Services
{
	/// <summary>
	/// The order of the games list.
	/// </summary>
	public enum GameSortOption
	{
		Alphabetical,
		LastPlayed,
		MostPlayed,
	}
}
