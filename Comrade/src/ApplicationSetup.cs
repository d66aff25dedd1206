using System;
using System.IO;
using System.Reflection;
using System.Configuration;

using BelbeTia.Core;
using BelbeTia.Core.Diagnostics;

namespace Comrade
{
	public class ApplicationSetup
	{
		/// <summary>
		/// An instance to access app versioning and upating
		/// </summary>
		public Versioning Versioning;
		/// <summary>
		/// An instance to the children class which handles parsing the app's commandline.
		/// </summary>
		public CommandLine CommandLine;
		/// <summary>
		/// The UI thread that may be updated when the patch fails at validation.  This
		/// is a UI specific control... only used for applications with a UI of WindowsForms
		/// </summary>
		public System.ComponentModel.ISynchronizeInvoke SynchronizingObject;
		/// <summary>
		/// Default constructor for ApplicationSetup.
		/// </summary>
		public ApplicationSetup()
		{
		}

		/// <summary>
		/// Initialize required modules, queue, versioning
		/// </summary>
		public void Initialize(string[] commandline)
		{
			//load our metrics sync channel for the driver and queue
			Metrics.SynchronizationObject = SynchronizingObject;
			Metrics.Server = ConfigurationSettings.AppSettings["Metrics.Server"];
			Metrics.Version = Versioning.VER_UNIQUEID;


			//Setup the directories
			Information.DataRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BelbeTia");

			// We will look to le alternate xml configurations for alternate data paths, so we can use test and testweb on the same machines
			string strDataFolder = ConfigurationSettings.AppSettings["Information.AltDataRoot"];
			if (!Util.IsEmpty(strDataFolder))
			{
				Information.DataRoot = Path.Combine(Information.DataRoot, strDataFolder);
			}
			// The data root ends up as LocalApplicationData\BelbeTia\Comrade, or
			// LocalApplicationData\BelbeTia\<AltDataRoot>\Comrade when the setting is present.
			Information.DataRoot = Path.Combine(Information.DataRoot, "Comrade");

			//setup Versioning, and load settings
			Versioning = new Versioning();

			Versioning.SynchronizingObject = SynchronizingObject;
			// This reads Versioning.ReLaunchParms before the next line overwrites it. Swapping the
			// two lines would parse this launch's own arguments twice.
			CommandLine = new CommandLine(string.Format("{0} {1}", System.Environment.CommandLine, Versioning.ReLaunchParms));
			Versioning.ReLaunchParms = getRelaunchParams(commandline);

			//The user may have specif debug parameters
			if(CommandLine.DebugLevel != Logger.Category.None)
			{
				// Time-stamped file logging is turned on only when a debug level was given on the
				// command line.
				Log.LogTime = true;
				Log.LogToFile = true;
				Log.LogLevel.Level = CommandLine.DebugLevel;
				System.Diagnostics.Debug.AutoFlush = true;
				System.Diagnostics.Trace.AutoFlush = true;
			}

			// make the download queue log to the same file we're using
			BelbeTia.Downloader.Queue.DebugLevel = (System.Diagnostics.TraceLevel)Log.LogLevel.Level;
			// Log.LogFile must contain a '.', or LastIndexOf returns -1 and Substring throws. For
			// example, "comrade.log" gives the queue a DebugPath of "comrade".
			BelbeTia.Downloader.Queue.DebugPath = Log.LogFile.Substring(0, Log.LogFile.LastIndexOf('.'));


			//Log the application start
			Log.Info("************************************************************************");
			Log.Info("************************ Application Start *****************************");
			Log.Info("************************************************************************");
			Log.Info(string.Empty);

			// Failing to log environment details must not stop start-up, so any exception here is
			// swallowed.
			try
			{
				Log.Info("OS Version = " + System.Environment.OSVersion.ToString());
				Log.Info(".Net Runtime Version = " + System.Environment.Version.ToString());
				Log.Info("Comrade Version = " + Assembly.GetExecutingAssembly().GetName().Version.ToString());
			}
			catch{};

			// init the versioning
			Versioning.Init(CommandLine.PatchFailed);
			if (Versioning.PatchFailed)
			{
				// Show a form that patching failed
				UpdateFailedForm form = new UpdateFailedForm();
				// ShowDialog is modal, so Initialize does not return until the user closes the
				// notice.
				form.ShowDialog();
				form.Dispose();
				form = null;
			}			
		}

		/// <summary>
		/// Checks for application updates.
		/// </summary>
		public void CheckForUpdates()
		{
			Versioning.UpdateCheck(true);
		}
		/// <summary>
		/// Serializes the string[] into a string to use when relaunching the app
		/// </summary>
		/// <param name="args"></param>
		/// <returns></returns>
		private string getRelaunchParams(string[] args)
		{
			// Returns null when args is empty. For example, {"-a", "-b"} gives "-a -b".
			string result = null;
			foreach(string arg in args)
			{
				// Each argument after the first is joined with a single space. An empty first
				// argument leaves result empty, so the next argument is also added without a
				// space.
				if (string.IsNullOrEmpty(result))
				{
					result += arg;
				}
				else
				{
					result += " " + arg;
				}
			}
			return result;
		}
	}
}
