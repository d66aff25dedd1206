namespace BelbeTia.Presence
{
	/// <summary>
	/// Whether a Connection has an operation of some kind under way.
	/// </summary>
	public enum OperationState
	{
		None,
		Running
	}
}
