using System;
using System.Runtime.InteropServices;

namespace BelbeTia.Core.Win32
{
	/// <summary>
	/// The Win32 APPBARDATA structure (SHAppBarMessage).
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct APPBARDATA
	{
		public int cbSize;
		public IntPtr hWnd;
		public uint uCallbackMessage;
		public uint uEdge;
		public RECT rc;
		public IntPtr lParam;
	}
}
