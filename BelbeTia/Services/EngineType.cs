namespace BelbeTia.Services
{
	/// <summary>
	/// The engine a game is built on (the catalogue's engine attribute).
	/// </summary>
	public enum EngineType
	{
		Unknown,
		Gamebryo,
	}
}
