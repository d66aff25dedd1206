using System;
using System.Drawing;
using System.Windows.Forms;

namespace BelbeTia.Core.Win32
{
	/// <summary>
	/// The program's icon in the notification area (the tray) of the taskbar.
	/// </summary>
	public static class NotifyControl
	{
		private static NotifyIcon _icon;

		/// <summary>
		/// Where the icon is on the screen, in pixels: the icon's size around the pointer that came on it; empty until
		/// then.
		/// </summary>
		public static RECT IconRect { get; set; }

		/// <summary>
		/// Shows <paramref name="icon"/> in the notification area until Hide; <paramref name="hover"/> runs when the
		/// pointer comes on it.
		/// </summary>
		public static void Show(Icon icon, EventHandler hover)
		{
			Hide();
			_icon = new NotifyIcon();
			_icon.Icon = icon;
			_icon.MouseMove += delegate(object sender, MouseEventArgs e)
			{
				Point pointer = Control.MousePosition;
				Size size = SystemInformation.SmallIconSize;
				RECT rect = new RECT();
				rect.left = pointer.X - size.Width / 2;
				rect.top = pointer.Y - size.Height / 2;
				rect.right = rect.left + size.Width;
				rect.bottom = rect.top + size.Height;
				IconRect = rect;
				hover(sender, e);
			};
			_icon.Visible = true;
		}

		/// <summary>
		/// Takes the icon out of the notification area.
		/// </summary>
		public static void Hide()
		{
			if (_icon == null)
				return;
			_icon.Visible = false;
			_icon.Dispose();
			_icon = null;
		}
	}
}
