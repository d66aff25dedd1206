using System.Runtime.InteropServices;

namespace BelbeTia.Core.Win32
{
	/// <summary>
	/// The Win32 POINT structure.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct POINT2
	{
		public int x;
		public int y;
	}
}
