/*
 * A Win32 rectangle. Width and Height are right minus left and bottom minus top, so left 10 and
 * right 42 give 32.
 */
using System.Runtime.InteropServices;

namespace BelbeTia.Core.Win32
{
	/// <summary>
	/// The Win32 RECT structure.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct RECT
	{
		public int left;
		public int top;
		public int right;
		public int bottom;

		public int Width
		{
			get { return right - left; }
		}

		public int Height
		{
			get { return bottom - top; }
		}
	}
}
