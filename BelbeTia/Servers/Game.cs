namespace BelbeTia.Servers
{
	/// <summary>
	/// A game as the server lists show it.
	/// </summary>
	public class Game
	{
		/// <summary>
		/// The name of the game's mod.
		/// </summary>
		public string Mod { get; set; }
	}
}
