using System;
using System.Windows.Forms;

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

		// It takes the ApplicationSetup as soon as that is in the build (start-up issue).
		public ApplicationState()
		{
			_instance = this;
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

		#region Presence
		#endregion

		#region Games
		private readonly BelbeTia.Services.ServiceManager _serviceManager = new BelbeTia.Services.ServiceManager();

		/// <summary>
		/// The services catalogue, with the installed games and their patches.
		/// </summary>
		public BelbeTia.Services.ServiceManager ServiceManager
		{
			get { return _serviceManager; }
		}

		/// <summary>
		/// The games are the services the program supports (the catalogue's game entries).
		/// </summary>
		public static bool IsServiceSupported(BelbeTia.Services.Service service)
		{
			return service is BelbeTia.Services.GameService;
		}
		#endregion
	}
}
