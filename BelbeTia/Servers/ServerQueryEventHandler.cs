namespace BelbeTia.Servers
{
	/// <summary>
	/// A server query moved on: sender is the QueryResult, oldState its state before this update.
	/// </summary>
	public delegate void ServerQueryEventHandler(object sender, QueryState oldState, int percentDone);
}
