using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace Comrade
{
	public class ProcessWatcher
	{
		private Process          _process = null;
		public bool IsActive {get {return _process!=null;}}
		private ProcessEndedDelegate _delegate = null;

		public delegate void ProcessEndedDelegate();	// exceptions raised on an alt thread cannot communicate back very well, so we'll use a dedicated callback scheme

		public static ProcessWatcher CreateProcessWatcher(string path,ProcessEndedDelegate processEndedDelegate)
		{
			// constructor that checks validity
			ProcessWatcher watcher = new ProcessWatcher();
			watcher.Start(path,processEndedDelegate);
			// A failed start leaves _process null, so the caller gets null instead of a watcher
			// that will never report.
			return watcher.IsActive ? watcher : null;
		}
		private ProcessWatcher(){}	// prevent direct occurrence
		private void Start(string path,ProcessEndedDelegate processEndedDelegate)
		{
			_delegate = processEndedDelegate;
			try
			{
			  _process = new System.Diagnostics.Process();
			  _process.StartInfo.UseShellExecute = true;
			  _process.StartInfo.FileName  = path;
			  _process.StartInfo.Verb = "open";	// in case it's ShellExecuted (when UseShellExecute is true)
			  _process.EnableRaisingEvents = true;
				// Exited is marshalled through this object onto its thread, so the callback runs
				// there rather than on a pool thread.
				_process.SynchronizingObject = ApplicationState.Instance.SynchronizingObject;	// prevent weird events called on a background thread
			  _process.Exited+=new System.EventHandler(process_Exited);
			  _process.Start();
			}
			catch(Exception e)
			{
				BelbeTia.Core.Diagnostics.Log.Warning("Unable to patch: "+path, e);
				// The callback still runs on a failed start, before CreateProcessWatcher returns
				// null, so the caller hears of the failure either way.
				close();
			}
		}
		private void close()
		{
			if(_process!=null)
			{
				_process.Close();
				// Clearing _process makes IsActive false once the process ends or fails.
				_process.Exited-=new System.EventHandler(process_Exited);
				_process = null;
			}
			if(_delegate!=null)
			{
				_delegate();
			}
		}
		private void process_Exited(object sender, System.EventArgs e)
		{
			close(); // we only have one event for the process to close: the upload was terminated for some reason
		}//process_Exited
	}
}
