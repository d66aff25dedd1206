using System.Runtime.InteropServices;

namespace UACComrade
{
	/// <summary>
	/// Runs a program (a game or its installer) for the program, elevated when it is created through
	/// Win32Helper.LaunchElevatedCOMObject, and follows it until it ends.
	/// </summary>
	[ComVisible(true)]
	[Guid("7EC66E8C-4B8B-4128-9A79-7955DB02B1C1")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IUACActions
	{
		/// <summary>
		/// Starts the program at <paramref name="path"/> with <paramref name="args"/>, unless the one
		/// launched before is still running.
		/// </summary>
		void LaunchGame(string path, string args);

		/// <summary>
		/// AlreadyRunning while the launched program runs.
		/// </summary>
		LaunchResult GetLaunchResult();

		/// <summary>
		/// Waits until the launched program ends (or the wait is cancelled) and says what became of it.
		/// </summary>
		LaunchResult WaitForLaunchResult();

		/// <summary>
		/// Ends a WaitForLaunchResult early.
		/// </summary>
		void CancelWaitForLaunchResult();

		/// <summary>
		/// The exit code of the program that ended.
		/// </summary>
		int GetExitCode();
	}
}
