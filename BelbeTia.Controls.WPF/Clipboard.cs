using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace BelbeTia.Controls.WPF
{
	/// <summary>
	/// Puts text on the system clipboard.
	/// </summary>
	public static class Clipboard
	{
		/// <summary>
		/// Puts the text on the clipboard as plain text, where it stays after the program exits.
		/// While another program holds the clipboard open the call fails, so it is tried a few
		/// times; the callers don't catch, so a copy that still fails is given up quietly.
		/// </summary>
		public static void SetText(string text)
		{
			for (int attempt = 0; attempt < 5; attempt++)
			{
				try
				{
					System.Windows.Clipboard.SetDataObject(text ?? string.Empty, true);
					return;
				}
				catch (COMException)
				{
					Thread.Sleep(50);
				}
			}
		}
	}
}
