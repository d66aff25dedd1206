using System;

namespace BelbeTia.Core.Win32
{
	/// <summary>
	/// The callback of Win32Helper.EnumWindows: return true to go on with the next window.
	/// </summary>
	public delegate bool EnumWindowsProc(IntPtr hwnd, IntPtr lParam);
}
