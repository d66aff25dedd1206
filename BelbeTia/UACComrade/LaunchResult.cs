namespace UACComrade
{
	/// <summary>
	/// What became of the last launch of an IUACActions.
	/// </summary>
	public enum LaunchResult
	{
		/// <summary>Nothing launched yet.</summary>
		Unknown,
		/// <summary>The launched program is still running.</summary>
		AlreadyRunning,
		/// <summary>The launched program ran and ended.</summary>
		Exited,
		/// <summary>The program could not be started.</summary>
		Failed,
	}
}
