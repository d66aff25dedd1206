namespace Comrade
{
	/// <summary>
	/// How the games list shows the games: as icons or as lines of text.
	/// </summary>
	public enum GameListViewOption
	{
		Icon,
		Line,
		/// <summary>
		/// None chosen; the games show as icons.
		/// </summary>
		None
	}
}
