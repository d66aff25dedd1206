using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using BelbeTia.Services;
using UACComrade;

namespace Comrade
{
	/// <summary>
	/// Knows the games (launched here) and the patches (run through a ProcessWatcher) that are
	/// running; the newest of them is the active process.
	/// </summary>
	public class ProcessMonitor : IProcessMonitor
	{
		private readonly ObservableCollection<RunningProcess> runningProcesses = new ObservableCollection<RunningProcess>();
		private RunningProcess activeProcess;

		public event EventHandler ActiveProcessChanged;
		public event EventHandler ActiveProcessChanging;

		public ObservableCollection<RunningProcess> RunningProcesses
		{
			get { return runningProcesses; }
		}

		public RunningProcess ActiveProcess
		{
			get { return activeProcess; }
		}

		/// <summary>
		/// The running game (or patch) of this service, or null.
		/// </summary>
		public RunningProcess Find(Service service)
		{
			foreach (RunningProcess process in runningProcesses)
			{
				if (process.Service == service)
					return process;
			}
			return null;
		}

		/// <summary>
		/// Starts the service's game (joining the server at <paramref name="address"/> when one is
		/// given) and follows it until it ends. False when it runs already or could not start.
		/// </summary>
		public bool Launch(Service service, string address)
		{
			if (Find(service) != null)
				return false;
			IUACActions launcher = new UACActions();
			launcher.LaunchGame(service.RunPath, service.GetRunArguments(address));
			if (launcher.GetLaunchResult() != LaunchResult.AlreadyRunning)
				return false;

			RunningProcess process = new RunningProcess(service.RunPath, service);
			Add(process);
			Thread wait = new Thread(delegate()
			{
				launcher.WaitForLaunchResult();
				// The end is told on the UI thread, as the ProcessWatcher's is.
				ISynchronizeInvoke sync = ApplicationState.Instance.SynchronizingObject;
				if (sync != null && sync.InvokeRequired)
					sync.Invoke(new Action<RunningProcess>(Remove), new object[] { process });
				else
					Remove(process);
			});
			wait.IsBackground = true;
			wait.Start();
			return true;
		}

		/// <summary>
		/// Opens a file (a patch of <paramref name="service"/>'s game) through a ProcessWatcher and
		/// follows it until it ends; null when it could not start (<paramref name="processEnded"/> is
		/// called either way).
		/// </summary>
		public ProcessWatcher Watch(string path, Service service, ProcessWatcher.ProcessEndedDelegate processEnded)
		{
			RunningProcess process = new RunningProcess(path, service);
			Add(process);
			return ProcessWatcher.CreateProcessWatcher(path, delegate()
			{
				Remove(process);
				if (processEnded != null)
					processEnded();
			});
		}

		private void Add(RunningProcess process)
		{
			runningProcesses.Add(process);
			setActiveProcess(process);
		}

		private void Remove(RunningProcess process)
		{
			runningProcesses.Remove(process);
			if (process == activeProcess)
				setActiveProcess(runningProcesses.Count > 0 ? runningProcesses[runningProcesses.Count - 1] : null);
		}

		private void setActiveProcess(RunningProcess process)
		{
			if (ActiveProcessChanging != null)
				ActiveProcessChanging(this, EventArgs.Empty);
			activeProcess = process;
			if (ActiveProcessChanged != null)
				ActiveProcessChanged(this, EventArgs.Empty);
		}
	}
}
