/*
 * Declares the native calls the program makes into Windows and into the NVIDIA driver library. The
 * user32 and shell32 imports are bare signatures, to be filled with this namespace's structures.
 * GetNvidiaForceWareVersion looks up two driver functions by ID, then calls them in order:
 * initialize, then read the version. Any failure gives false. LaunchElevatedCOMObject builds bind
 * options and asks COM for an administrator instance of a class.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace BelbeTia.Core.Win32
{
	/// <summary>
	/// Calls into Windows (user32, shell32, ole32) and the NVIDIA driver library.
	/// </summary>
	public static class Win32Helper
	{
		#region user32 / shell32

		[DllImport("user32.dll")]
		public static extern IntPtr GetForegroundWindow();

		/// <summary>
		/// The callback runs for each top-level window while this call lasts, so the delegate
		/// passed must stay referenced until it returns.
		/// </summary>
		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool EnumWindows(EnumWindowsProc callback, IntPtr lParam);

		[DllImport("user32.dll")]
		public static extern IntPtr GetWindow(IntPtr hwnd, int command);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr SendMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam);

		[DllImport("user32.dll")]
		public static extern IntPtr MonitorFromPoint(POINT2 pt, uint flags);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool GetMonitorInfo(IntPtr monitor, ref MONITORINFO info);

		[DllImport("user32.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool GetCursorPos(ref POINT2 pt);

		/// <summary>
		/// The caller sets data.cbSize to the size of APPBARDATA first; msg takes an ABMsg value
		/// such as ABM_GETTASKBARPOS.
		/// </summary>
		[DllImport("shell32.dll")]
		public static extern uint SHAppBarMessage(int msg, ref APPBARDATA data);

		#endregion

		#region NVIDIA driver version

		private const uint NVAPI_INITIALIZE = 0x0150E828;
		private const uint NVAPI_SYS_GETDRIVERANDBRANCHVERSION = 0x2926AAAD;

		[DllImport("nvapi.dll", EntryPoint = "nvapi_QueryInterface", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr NvApiQueryInterface32(uint id);

		[DllImport("nvapi64.dll", EntryPoint = "nvapi_QueryInterface", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr NvApiQueryInterface64(uint id);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate int NvApiInitialize();

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate int NvApiGetDriverAndBranchVersion(out uint version, StringBuilder branch);

		/// <summary>
		/// Reads the NVIDIA display driver's version, packed as in 17474 for 174.74. False (and the
		/// version untouched) when there is no NVIDIA driver.
		/// </summary>
		public static bool GetNvidiaForceWareVersion(ref int version)
		{
			try
			{
				// A process can only load a library of its own bitness, so a 64-bit process
				// (8-byte pointers) asks nvapi64.dll and a 32-bit one nvapi.dll.
				IntPtr init = IntPtr.Size == 8 ? NvApiQueryInterface64(NVAPI_INITIALIZE) : NvApiQueryInterface32(NVAPI_INITIALIZE);
				IntPtr get = IntPtr.Size == 8 ? NvApiQueryInterface64(NVAPI_SYS_GETDRIVERANDBRANCHVERSION) : NvApiQueryInterface32(NVAPI_SYS_GETDRIVERANDBRANCHVERSION);
				if (init == IntPtr.Zero || get == IntPtr.Zero)
					return false;
				// The driver library must be initialized before the version call; a non-zero
				// status from either call is taken as failure.
				if (((NvApiInitialize)Marshal.GetDelegateForFunctionPointer(init, typeof(NvApiInitialize)))() != 0)
					return false;
				uint ver;
				// The native call writes the branch name into this buffer; only the version is
				// kept.
				StringBuilder branch = new StringBuilder(64);
				if (((NvApiGetDriverAndBranchVersion)Marshal.GetDelegateForFunctionPointer(get, typeof(NvApiGetDriverAndBranchVersion)))(out ver, branch) != 0)
					return false;
				version = (int)ver;
				return true;
			}
			catch (Exception)
			{
				// No NVIDIA library on this machine (DllNotFoundException, EntryPointNotFoundException).
				return false;
			}
		}

		#endregion

		#region Elevated COM object

		[StructLayout(LayoutKind.Sequential)]
		private struct BIND_OPTS3
		{
			public int cbStruct;
			public int grfFlags;
			public int grfMode;
			public int dwTickCountDeadline;
			public int dwTrackFlags;
			public int dwClassContext;
			public int locale;
			public IntPtr pServerInfo;
			public IntPtr hwnd;
		}

		private const int CLSCTX_LOCAL_SERVER = 4;

		[DllImport("ole32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, PreserveSig = false)]
		[return: MarshalAs(UnmanagedType.Interface)]
		private static extern object CoGetObject(string name, ref BIND_OPTS3 bindOptions, [MarshalAs(UnmanagedType.LPStruct)] Guid iid);

		/// <summary>
		/// Creates the COM object of class <paramref name="clsid"/> in an elevated (administrator)
		/// process through the elevation moniker, and returns its <paramref name="iid"/> interface.
		/// </summary>
		public static object LaunchElevatedCOMObject(Guid clsid, Guid iid)
		{
			BIND_OPTS3 options = new BIND_OPTS3();
			options.cbStruct = Marshal.SizeOf(typeof(BIND_OPTS3));
			// The elevated object runs in its own process, so only a local server is asked for.
			options.dwClassContext = CLSCTX_LOCAL_SERVER;
			// ToString("B") gives the braced GUID form for the moniker; with PreserveSig false, a
			// failing HRESULT, such as a refused elevation prompt, is thrown as an exception.
			return CoGetObject("Elevation:Administrator!new:" + clsid.ToString("B"), ref options, iid);
		}

		#endregion
	}
}
