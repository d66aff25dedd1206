namespace BelbeTia.Servers
{
	/// <summary>
	/// What is known of a server. Returned is another name of Complete, Buggy of Dead.
	/// </summary>
	public enum ServerDataState
	{
		/// <summary>
		/// Named by the master list (with the list's fields), not yet answered itself.
		/// </summary>
		Listed,
		/// <summary>
		/// The server answered: its rules, players and ping are known.
		/// </summary>
		Complete,
		Returned = Complete,
		/// <summary>
		/// The server did not answer.
		/// </summary>
		Dead,
		Buggy = Dead
	}
}
