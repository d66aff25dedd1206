using System;
using System.ComponentModel;
using System.Windows.Forms;

using Comrade.Reactions;

namespace Comrade
{
	/// <summary>
	/// The program's state: it owns the connection, the managers of the games, comrades and downloads, and
	/// tells the windows what happens through UIEvents. It needs no WPF type.
	/// </summary>
	public class ApplicationState : IWin32Window
	{
		private static ApplicationState _instance;
		private ReadyState _readyState = ReadyState.Login;

		/// <summary>
		/// The state of the program that <paramref name="setup"/> has set up.
		/// </summary>
		public ApplicationState(ApplicationSetup setup)
		{
			_instance = this;
			SynchronizingObject = setup.SynchronizingObject;
			CommandLine = setup.CommandLine;
		}

		/// <summary>
		/// The one state of the running program.
		/// </summary>
		public static ApplicationState Instance
		{
			get { return _instance; }
		}

		public static string AppName
		{
			get { return "Comrade"; }
		}

		/// <summary>
		/// The handle of the program's main window, which the WinForms dialogs take as their owner.
		/// </summary>
		public IntPtr Handle { get; set; }

		public bool Initailized { get; private set; }

		public bool ShuttingDown { get; private set; }

		public ReadyState ReadyState
		{
			get { return _readyState; }
		}

		public event EventHandler ReadyStateChanged;

		private void SetReadyState(ReadyState state)
		{
			if (_readyState == state)
				return;
			_readyState = state;
			if (ReadyStateChanged != null)
				ReadyStateChanged(this, EventArgs.Empty);
		}

		/// <summary>
		/// Creates the connection and the managers, then shows the sign-in.
		/// </summary>
		public void Start()
		{
			Initailized = true;
			_readyState = ReadyState.Login;
			if (ReadyStateChanged != null)
				ReadyStateChanged(this, EventArgs.Empty);
		}

		public void Shutdown()
		{
			ShuttingDown = true;
		}

		#region Start-up and notices

		private readonly Notices _notices = new Notices();

		/// <summary>
		/// The UI thread, which timers and process events are handed to.
		/// </summary>
		public ISynchronizeInvoke SynchronizingObject { get; private set; }

		/// <summary>
		/// The command line to act on: the program's own, or a later copy's that asks for another login.
		/// </summary>
		public CommandLine CommandLine { get; set; }

		/// <summary>
		/// The alerts, newest first.
		/// </summary>
		public Notices Notices
		{
			get { return _notices; }
		}

		#endregion

		#region Presence
		#endregion

		#region Games
		#endregion
	}
}
