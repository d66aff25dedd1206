using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using Microsoft.Win32;

using BelbeTia.Core.Diagnostics;

namespace Comrade
{
	/// <summary>
	/// The application's version and its update: asks the update service (appSettings
	/// "Versioning.UpdateService") for the newest version of this distribution, downloads its patch
	/// and runs it. Events are raised through SynchronizingObject when one is set.
	/// </summary>
	public class Versioning
	{
		/// <summary>This build's version number.</summary>
		public const int VER_UNIQUEID = 1000;
		/// <summary>This build's distribution.</summary>
		public const int VER_DISTID = 1;

		private const string SettingsKey = @"Software\BelbeTia\Comrade";

		public event EventHandler StateChanged;
		public event EventHandler PatchAvailableChanged;
		public event EventHandler PatchReadyChanged;
		public event EventHandler ErrorStateChanged;
		public event DownloadProgressEventHandler DownloadProgress;

		public ISynchronizeInvoke SynchronizingObject;

		private PatchState _state = PatchState.Idle;
		private bool _patchAvailable;
		private bool _patchMandatory;
		private bool _patchReady;
		private bool _patchFailed;
		private string _patchName;
		private string _patchUrl;
		private string _patchFile;
		private string _error;
		private string _reLaunchParms;
		private DateTime _checkingStartTime;

		/// <summary>
		/// Loads the parameters the copy that applied a patch left for this one.
		/// </summary>
		public Versioning()
		{
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SettingsKey, true))
			{
				if (key != null)
				{
					_reLaunchParms = key.GetValue("ReLaunchParms") as string;
					key.DeleteValue("ReLaunchParms", false);
				}
			}
		}

		/// <summary>
		/// The command line to start the program with again once a patch is installed.
		/// </summary>
		public string ReLaunchParms
		{
			get { return _reLaunchParms; }
			set { _reLaunchParms = value; }
		}

		public PatchState State { get { return _state; } }
		public bool PatchAvailable { get { return _patchAvailable; } }
		public bool PatchMandatory { get { return _patchMandatory; } }
		public string PatchName { get { return _patchName; } }
		public bool PatchReady { get { return _patchReady; } }
		/// <summary>The last patch could not be installed.</summary>
		public bool PatchFailed { get { return _patchFailed; } }
		public DateTime CheckingStartTime { get { return _checkingStartTime; } }

		/// <summary>
		/// A patch is available and has still to be downloaded.
		/// </summary>
		public bool DownloadRequired
		{
			get { return _patchAvailable && !_patchReady && _state != PatchState.Downloading; }
		}

		public void Init(bool patchFailed)
		{
			_patchFailed = patchFailed;
		}

		/// <summary>
		/// Asks the update service for the newest version in the background: the state goes
		/// Checking, CheckComplete, HaveResults and back to Idle. With <paramref name="download"/>
		/// an available patch is downloaded right away.
		/// </summary>
		public void UpdateCheck(bool download)
		{
			if (_state != PatchState.Idle)
				return;
			_checkingStartTime = DateTime.Now;
			SetState(PatchState.Checking);
			ThreadPool.QueueUserWorkItem(delegate { Check(download); });
		}

		private void Check(bool download)
		{
			// The answer is "version <tab> name <tab> patch url <tab> mandatory", or nothing.
			string[] newest = null;
			try
			{
				using (WebClient client = new WebClient())
					newest = client.DownloadString(ConfigurationSettings.AppSettings["Versioning.UpdateService"] + "?distid=" + VER_DISTID).Trim().Split('\t');
				SetError(null);
			}
			catch (Exception ex)
			{
				Log.Warning("Update check failed.", ex);
				SetError(ex.Message);
			}
			SetState(PatchState.CheckComplete);
			if (newest != null && newest.Length >= 4 && int.Parse(newest[0]) > VER_UNIQUEID)
			{
				_patchName = newest[1];
				_patchUrl = newest[2];
				_patchMandatory = newest[3] == "1";
				SetPatchAvailable(true);
			}
			else
			{
				SetPatchAvailable(false);
			}
			SetState(PatchState.HaveResults);
			SetState(PatchState.Idle);
			if (download && _patchAvailable)
				DownloadPatch();
		}

		/// <summary>
		/// Downloads the patch in the background, raising DownloadProgress; PatchReady is set when
		/// it is complete.
		/// </summary>
		public void DownloadPatch()
		{
			if (!DownloadRequired)
				return;
			SetState(PatchState.Downloading);
			ThreadPool.QueueUserWorkItem(delegate { Download(); });
		}

		private void Download()
		{
			string file = Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(_patchUrl).LocalPath));
			bool done = false;
			try
			{
				DateTime start = DateTime.Now;
				using (WebResponse response = WebRequest.Create(_patchUrl).GetResponse())
				using (Stream input = response.GetResponseStream())
				using (FileStream output = File.Create(file))
				{
					long total = response.ContentLength, received = 0;
					byte[] buffer = new byte[8192];
					int count;
					while ((count = input.Read(buffer, 0, buffer.Length)) > 0)
					{
						output.Write(buffer, 0, count);
						received += count;
						TimeSpan elapsed = DateTime.Now - start;
						DownloadProgressEventArgs e = new DownloadProgressEventArgs(total > 0 ? (int)(received * 100 / total) : 0,
							total > 0 ? TimeSpan.FromTicks(elapsed.Ticks * (total - received) / received) : TimeSpan.Zero);
						Raise(DownloadProgress, e);
						if (e.Cancel)
							break;
					}
					done = count == 0;
				}
				SetError(null);
			}
			catch (Exception ex)
			{
				Log.Warning("Unable to download the patch " + _patchUrl, ex);
				SetError(ex.Message);
			}
			if (!done)
			{
				File.Delete(file);
				SetState(PatchState.Idle);
				return;
			}
			_patchFile = file;
			SetState(PatchState.DownloadingComplete);
			SetState(PatchState.Idle);
			_patchReady = true;
			Raise(PatchReadyChanged, EventArgs.Empty);
		}

		/// <summary>
		/// Runs the downloaded patch, which installs the new version and starts the program again
		/// with ReLaunchParms; the program then shuts down.
		/// </summary>
		public void ApplyPatch()
		{
			if (!_patchReady)
				return;
			SetState(PatchState.Installing);
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsKey))
				key.SetValue("ReLaunchParms", _reLaunchParms ?? string.Empty);
			try
			{
				Process.Start(_patchFile);
			}
			catch (Exception ex)
			{
				Log.Error("Unable to run the patch " + _patchFile, ex);
				SetError(ex.Message);
				SetState(PatchState.Idle);
			}
		}

		private void SetState(PatchState state)
		{
			_state = state;
			Raise(StateChanged, EventArgs.Empty);
		}

		private void SetPatchAvailable(bool available)
		{
			if (_patchAvailable == available)
				return;
			_patchAvailable = available;
			Raise(PatchAvailableChanged, EventArgs.Empty);
		}

		private void SetError(string error)
		{
			if (_error == error)
				return;
			_error = error;
			Raise(ErrorStateChanged, EventArgs.Empty);
		}

		/// <summary>
		/// Listeners read the state as it is when the event is raised, so the event waits for them.
		/// </summary>
		private void Raise(Delegate handler, EventArgs e)
		{
			if (handler == null)
				return;
			if (SynchronizingObject != null && SynchronizingObject.InvokeRequired)
				SynchronizingObject.Invoke(handler, new object[] { this, e });
			else
				handler.DynamicInvoke(this, e);
		}
	}
}
