namespace BelbeTia.Core.Win32
{
	/// <summary>
	/// The program's icon in the notification area (the tray) of the taskbar.
	/// </summary>
	public static class NotifyControl
	{
		/// <summary>
		/// Where the icon is on the screen, in pixels; set by what shows the icon, empty until then.
		/// </summary>
		public static RECT IconRect { get; set; }
	}
}
