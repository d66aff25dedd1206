namespace BelbeTia.Servers
{
	/// <summary>
	/// A player on a game server: the name, and everything the server tells of the player (the name
	/// under "player", then score, ping ...).
	/// </summary>
	public class PlayerData
	{
		private readonly DictionaryHash playerInfo = new DictionaryHash();

		public PlayerData(string name)
		{
			playerInfo["player"] = name;
		}

		public string player
		{
			get { return (string)playerInfo["player"]; }
		}

		public DictionaryHash PlayerInfo
		{
			get { return playerInfo; }
		}
	}
}
