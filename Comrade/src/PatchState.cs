namespace Comrade
{
	/// <summary>
	/// Where the application update stands (Versioning.State).
	/// </summary>
	public enum PatchState
	{
		Idle,
		Checking,
		CheckComplete,
		HaveResults,
		Downloading,
		DownloadingComplete,
		Installing,
	}
}
