/*
 * Starts one program at a time and follows it: LaunchGame sets the result to AlreadyRunning,
 * GetLaunchResult notices the exit on its next call and records the exit code, and
 * WaitForLaunchResult polls that until the exit or a cancel.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using BelbeTia.Core.Diagnostics;

namespace UACComrade
{
	/// <summary>
	/// The launcher behind IUACActions (the class of the elevated COM object). One launch at a time.
	/// </summary>
	[ComVisible(true)]
	[Guid("65427536-1A4D-4fd1-B000-4D6D8E3E7EAD")]
	[ClassInterface(ClassInterfaceType.None)]
	public class UACActions : IUACActions
	{
		private Process process;
		private LaunchResult result = LaunchResult.Unknown;
		private int exitCode;
		/// <summary>
		/// Starts set; a successful launch resets it, and only CancelWaitForLaunchResult sets it
		/// again, which ends any wait.
		/// </summary>
		private readonly ManualResetEvent waitEnded = new ManualResetEvent(true);

		public void LaunchGame(string path, string args)
		{
			if (GetLaunchResult() == LaunchResult.AlreadyRunning)
				return;
			process = new Process();
			process.StartInfo.FileName = path;
			process.StartInfo.Arguments = args;
			process.StartInfo.WorkingDirectory = Path.GetDirectoryName(path);
			process.StartInfo.UseShellExecute = false;
			try
			{
				process.Start();
				result = LaunchResult.AlreadyRunning;
				waitEnded.Reset();
			}
			catch (Exception e)
			{
				Log.Warning("Unable to launch " + path, e);
				process = null;
				result = LaunchResult.Failed;
			}
		}

		public LaunchResult GetLaunchResult()
		{
			lock (waitEnded)
			{
				if (result == LaunchResult.AlreadyRunning && process.HasExited)
				{
					// Read before Close, which releases the process; GetExitCode returns this
					// stored value, 0 before any exit is seen.
					exitCode = process.ExitCode;
					process.Close();
					result = LaunchResult.Exited;
				}
				return result;
			}
		}

		public LaunchResult WaitForLaunchResult()
		{
			while (GetLaunchResult() == LaunchResult.AlreadyRunning)
			{
				// Wakes every 250 ms to check for the exit; it returns true only once the wait is
				// cancelled.
				if (waitEnded.WaitOne(250))
					break;
			}
			return GetLaunchResult();
		}

		public void CancelWaitForLaunchResult()
		{
			waitEnded.Set();
		}

		public int GetExitCode()
		{
			return exitCode;
		}
	}
}
