using System;
using System.Windows.Forms;

namespace BelbeTia.Controls
{
	/// <summary>
	/// Lets a native window handle stand where WinForms asks for an owner window.
	/// </summary>
	public class Win32HandleWrapper : IWin32Window
	{
		private readonly IntPtr _handle;

		public Win32HandleWrapper(IntPtr handle)
		{
			_handle = handle;
		}

		public IntPtr Handle
		{
			get { return _handle; }
		}
	}
}
