using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace BelbeTia.Core
{
	/// <summary>
	/// Keeps one running copy of a program. The first copy holds a lock on a file named after the
	/// program (a file lock holds between processes on Windows and under Mono alike) and listens on
	/// a local port, which it writes, with its window, into a second file. A later copy finds it
	/// there, hands it its command line and brings its window to the front. The first copy raises
	/// DataReceived on the thread that called SetFirstInstance(string).
	/// </summary>
	public class SingleProgramInstance : IDisposable
	{
		private FileStream _lock;
		private string _infoFile;
		private TcpListener _listener;
		private SynchronizationContext _context;
		private IntPtr _handle = IntPtr.Zero;

		public event DataReceivedEventHandler DataReceived;

		/// <summary>
		/// True when this is the first running copy.
		/// </summary>
		public bool IsSingleInstance
		{
			get { return _lock != null; }
		}

		/// <summary>
		/// Claims the first place under <paramref name="name"/>; IsSingleInstance tells whether
		/// another copy already holds it.
		/// </summary>
		public void SetFirstInstance(string name)
		{
			string path = Path.Combine(Path.GetTempPath(), name + "." + Environment.UserName);
			_infoFile = path + ".instance";
			FileStream file = new FileStream(path + ".lock", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
			try
			{
				file.Lock(0, 1);
			}
			catch (IOException)
			{
				// Another copy holds the lock.
				file.Dispose();
				return;
			}
			_lock = file;
			_context = SynchronizationContext.Current;
			_listener = new TcpListener(IPAddress.Loopback, 0);
			_listener.Start();
			_listener.BeginAcceptTcpClient(Accept, null);
			WriteInfo();
		}

		/// <summary>
		/// The window that later copies bring to the front.
		/// </summary>
		public void SetFirstInstance(IntPtr handle)
		{
			_handle = handle;
			if (IsSingleInstance)
				WriteInfo();
		}

		/// <summary>
		/// Hands <paramref name="data"/> to the first copy and brings its window to the front.
		/// </summary>
		public void RaiseOtherProcess(string data)
		{
			// The first copy may have taken the lock a moment ago and not yet written its port.
			for (int tries = 0; ; tries++)
			{
				try
				{
					string[] info = File.ReadAllText(_infoFile).Split(' ');
					using (TcpClient client = new TcpClient())
					{
						client.Connect(IPAddress.Loopback, int.Parse(info[0]));
						byte[] bytes = Encoding.UTF8.GetBytes(data);
						client.GetStream().Write(bytes, 0, bytes.Length);
					}
					BringToFront(new IntPtr(long.Parse(info[1])));
					return;
				}
				catch (Exception)
				{
					if (tries == 50)
						throw;
					Thread.Sleep(100);
				}
			}
		}

		private void WriteInfo()
		{
			File.WriteAllText(_infoFile, ((IPEndPoint)_listener.LocalEndpoint).Port + " " + _handle.ToInt64());
		}

		private void Accept(IAsyncResult result)
		{
			string data;
			try
			{
				using (TcpClient client = _listener.EndAcceptTcpClient(result))
				{
					_listener.BeginAcceptTcpClient(Accept, null);
					using (StreamReader reader = new StreamReader(client.GetStream(), Encoding.UTF8))
						data = reader.ReadToEnd();
				}
			}
			catch (Exception)
			{
				// The listener was stopped (Dispose), or the other copy went away while sending.
				return;
			}
			if (_context != null)
				_context.Post(delegate { OnDataReceived(data); }, null);
			else
				OnDataReceived(data);
		}

		private void OnDataReceived(string data)
		{
			if (DataReceived != null)
				DataReceived(this, new DataReceivedEventArgs(data));
		}

		[DllImport("user32.dll")]
		private static extern bool ShowWindow(IntPtr hwnd, int command);

		[DllImport("user32.dll")]
		private static extern bool SetForegroundWindow(IntPtr hwnd);

		private static void BringToFront(IntPtr hwnd)
		{
			if (hwnd == IntPtr.Zero)
				return;
			try
			{
				ShowWindow(hwnd, 9);	// SW_RESTORE
				SetForegroundWindow(hwnd);
			}
			catch (Exception)
			{
				// No user32 here (Mono on Linux): the data still got through.
			}
		}

		public void Dispose()
		{
			if (_lock != null)
			{
				_listener.Stop();
				File.Delete(_infoFile);
				_lock.Dispose();
				_lock = null;
			}
		}
	}
}
