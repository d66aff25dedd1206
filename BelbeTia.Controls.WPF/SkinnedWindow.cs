using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace BelbeTia.Controls.WPF
{
	/// <summary>
	/// The base of the program's windows. Each one takes its style from the loaded skin: the
	/// resource keyed {x:Type SkinnedWindow} (see Skinning), since a style keyed by the window's
	/// own type would not reach the derived windows.
	/// </summary>
	public class SkinnedWindow : Window
	{
		private bool escapeToClose = false;

		public SkinnedWindow()
		{
			SetResourceReference(StyleProperty, typeof(SkinnedWindow));
		}

		/// <summary>
		/// When true, the Escape key closes the window (once no control in it has used the key).
		/// </summary>
		public bool EscapeToClose
		{
			get { return escapeToClose; }
			set { escapeToClose = value; }
		}

		/// <summary>
		/// The window's Win32 handle; IntPtr.Zero until the window has been shown.
		/// </summary>
		public IntPtr Handle
		{
			get { return new WindowInteropHelper(this).Handle; }
		}

		/// <summary>
		/// Moves this window, if need be, so that it lies wholly in the work area of its monitor.
		/// </summary>
		public void EnsureVisible()
		{
			EnsureVisible(this);
		}

		/// <summary>
		/// Moves a window in its normal state, if need be, so that it lies wholly in the work area
		/// (the screen less the taskbar) of the monitor nearest to it. A window larger than the
		/// work area keeps its top-left corner in it.
		/// </summary>
		public static void EnsureVisible(Window window)
		{
			if (window.WindowState != WindowState.Normal)
				return;

			Rect bounds = new Rect(window.Left, window.Top, window.ActualWidth, window.ActualHeight);
			Rect area = WpfHelper.GetWorkArea(window, bounds);

			double left = Math.Max(area.Left, Math.Min(bounds.Left, area.Right - bounds.Width));
			double top = Math.Max(area.Top, Math.Min(bounds.Top, area.Bottom - bounds.Height));
			if (left != window.Left)
				window.Left = left;
			if (top != window.Top)
				window.Top = top;
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			if (!e.Handled && escapeToClose && e.Key == Key.Escape)
			{
				e.Handled = true;
				Close();
			}
		}
	}
}
