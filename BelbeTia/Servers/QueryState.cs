namespace BelbeTia.Servers
{
	/// <summary>
	/// Where a server query is. Querying and EndingQuery are other names of Sending and Complete.
	/// </summary>
	public enum QueryState
	{
		/// <summary>
		/// The list is asked for and the servers are being queried (percentDone of them have answered).
		/// </summary>
		Sending,
		Querying = Sending,
		/// <summary>
		/// Every server has answered or failed; the results are ready.
		/// </summary>
		Complete,
		EndingQuery = Complete
	}
}
