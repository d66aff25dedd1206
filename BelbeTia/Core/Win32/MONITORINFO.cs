using System.Runtime.InteropServices;

namespace BelbeTia.Core.Win32
{
	/// <summary>
	/// The Win32 MONITORINFO structure (GetMonitorInfo).
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct MONITORINFO
	{
		public int cbSize;
		public RECT rcMonitor;
		public RECT rcWork;
		public uint dwFlags;

		/// <summary>
		/// A MONITORINFO with its size filled in, ready for GetMonitorInfo.
		/// </summary>
		public static MONITORINFO Create()
		{
			MONITORINFO info = new MONITORINFO();
			info.cbSize = Marshal.SizeOf(typeof(MONITORINFO));
			return info;
		}
	}
}
