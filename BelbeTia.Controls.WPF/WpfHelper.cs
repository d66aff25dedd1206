using System;
using System.Diagnostics;
using System.Windows;
using BelbeTia.Core.Win32;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace BelbeTia.Controls.WPF
{
	/// <summary>
	/// Window and visual-tree helpers. The window methods are extensions, so they are called as
	/// WpfHelper.RestoreAndActivate(window) or window.RestoreAndActivate().
	/// </summary>
	public static class WpfHelper
	{
		#region Showing windows
		/// <summary>
		/// Shows the window without taking the focus from the active application.
		/// </summary>
		public static void ShowNoActivate(this Window window)
		{
			window.ShowActivated = false;
			window.Show();
		}

		/// <summary>
		/// Shows the window without activating it. While a game runs full screen the window goes
		/// just behind the game's window, so the game stays in front; otherwise it goes to the top
		/// of the other windows.
		/// </summary>
		public static void ShowBehindGameOrMakeTopWindow(this Window window)
		{
			IntPtr gameWindow = FindGameWindow();
			window.ShowNoActivate();

			IntPtr handle = new WindowInteropHelper(window).Handle;
			if (handle == IntPtr.Zero)
				return;
			NativeMethods.SetWindowPos(handle, gameWindow != IntPtr.Zero ? gameWindow : NativeMethods.HWND_TOP, 0, 0, 0, 0,
				NativeMethods.SWP_NOMOVE | NativeMethods.SWP_NOSIZE | NativeMethods.SWP_NOACTIVATE);
		}

		/// <summary>
		/// Shows the window if it is hidden, restores it if it is minimized and activates it.
		/// </summary>
		public static void RestoreAndActivate(this Window window)
		{
			if (!window.IsVisible)
				window.Show();
			if (window.WindowState == WindowState.Minimized)
				window.WindowState = WindowState.Normal;
			window.Activate();
		}

		/// <summary>
		/// Centers the window over another one (over the work area of its monitor when it is
		/// maximized); nothing changes when the other one is missing, hidden or minimized.
		/// </summary>
		public static void CenterOverWindow(Window window, Window over)
		{
			if (over == null || over == window || !over.IsVisible || over.WindowState == WindowState.Minimized)
				return;

			Rect bounds = new Rect(over.Left, over.Top, over.ActualWidth, over.ActualHeight);
			if (over.WindowState == WindowState.Maximized)
				bounds = GetWorkArea(over, over.RestoreBounds);
			window.Left = bounds.Left + (bounds.Width - window.ActualWidth) / 2;
			window.Top = bounds.Top + (bounds.Height - window.ActualHeight) / 2;
		}

		/// <summary>
		/// Returns the work area (the screen less the taskbar) of the monitor nearest to bounds;
		/// both are in the window's device-independent units.
		/// </summary>
		internal static Rect GetWorkArea(Window window, Rect bounds)
		{
			Matrix toDevice = Matrix.Identity;
			PresentationSource source = PresentationSource.FromVisual(window);
			if (source != null && source.CompositionTarget != null)
				toDevice = source.CompositionTarget.TransformToDevice;

			Point topLeft = toDevice.Transform(bounds.TopLeft);
			Point bottomRight = toDevice.Transform(bounds.BottomRight);
			RECT rect = new RECT();
			rect.left = (int)topLeft.X;
			rect.top = (int)topLeft.Y;
			rect.right = (int)bottomRight.X;
			rect.bottom = (int)bottomRight.Y;

			MONITORINFO info;
			if (!NativeMethods.ReadMonitorInfo(NativeMethods.MonitorFromRect(ref rect, NativeMethods.MONITOR_DEFAULTTONEAREST), out info))
				return SystemParameters.WorkArea;

			toDevice.Invert();
			return new Rect(toDevice.Transform(new Point(info.rcWork.left, info.rcWork.top)),
				toDevice.Transform(new Point(info.rcWork.right, info.rcWork.bottom)));
		}
		#endregion

		#region Flashing
		/// <summary>
		/// Flashes the window's caption and taskbar button until the window comes to the
		/// foreground.
		/// </summary>
		public static void FlashWindow(Window window)
		{
			flash(window, NativeMethods.FLASHW_ALL | NativeMethods.FLASHW_TIMERNOFG, uint.MaxValue, 0);
		}

		/// <summary>
		/// Flashes the window's caption and taskbar button count times, every timeout
		/// milliseconds (0: the system's cursor blink rate). flags are FLASHW_ values added to
		/// FLASHW_ALL (12, FLASHW_TIMERNOFG, flashes on until the window comes to the
		/// foreground). A count of 0 stops the flashing.
		/// </summary>
		public static void FlashWindow(Window window, int count, int flags, int timeout)
		{
			if (count == 0)
				flash(window, NativeMethods.FLASHW_STOP, 0, 0);
			else
				flash(window, NativeMethods.FLASHW_ALL | (uint)flags, (uint)count, (uint)timeout);
		}

		private static void flash(Window window, uint flags, uint count, uint timeout)
		{
			IntPtr handle = new WindowInteropHelper(window).Handle;
			if (handle == IntPtr.Zero)
				return;

			NativeMethods.FLASHWINFO info = new NativeMethods.FLASHWINFO();
			info.cbSize = (uint)System.Runtime.InteropServices.Marshal.SizeOf(typeof(NativeMethods.FLASHWINFO));
			info.hwnd = handle;
			info.dwFlags = flags;
			info.uCount = count;
			info.dwTimeout = timeout;
			NativeMethods.FlashWindowEx(ref info);
		}
		#endregion

		#region Game window
		/// <summary>
		/// Returns the window of a game running full screen: the foreground window, when it belongs
		/// to another program and covers its whole monitor (the desktop and the shell don't
		/// count). IntPtr.Zero when there is none.
		/// </summary>
		public static IntPtr FindGameWindow()
		{
			IntPtr hwnd = NativeMethods.GetForegroundWindow();
			if (hwnd == IntPtr.Zero || hwnd == NativeMethods.GetDesktopWindow() || hwnd == NativeMethods.GetShellWindow())
				return IntPtr.Zero;

			uint processId;
			NativeMethods.GetWindowThreadProcessId(hwnd, out processId);
			if (processId == (uint)Process.GetCurrentProcess().Id)
				return IntPtr.Zero;

			RECT rect;
			MONITORINFO info;
			if (!NativeMethods.GetWindowRect(hwnd, out rect) ||
				!NativeMethods.ReadMonitorInfo(NativeMethods.MonitorFromWindow(hwnd, NativeMethods.MONITOR_DEFAULTTONEAREST), out info))
				return IntPtr.Zero;

			bool fullScreen = rect.left <= info.rcMonitor.left && rect.top <= info.rcMonitor.top &&
				rect.right >= info.rcMonitor.right && rect.bottom >= info.rcMonitor.bottom;
			return fullScreen ? hwnd : IntPtr.Zero;
		}
		#endregion

		#region Visual tree
		/// <summary>
		/// Returns the element itself or its nearest ancestor that is of the given type (or
		/// derives from it), or null. Content elements such as a Hyperlink are walked up through
		/// the logical tree.
		/// </summary>
		public static DependencyObject FindAncestor(DependencyObject element, Type type)
		{
			while (element != null && !type.IsInstanceOfType(element))
			{
				if (element is Visual || element is Visual3D)
					element = VisualTreeHelper.GetParent(element);
				else
					element = LogicalTreeHelper.GetParent(element);
			}
			return element;
		}

		/// <summary>
		/// Returns the first visual of the given type (or derived from it) under root, searching
		/// breadth first and starting with root itself, or null.
		/// </summary>
		public static Visual FindVisualByType(Visual root, Type type)
		{
			System.Collections.Generic.Queue<DependencyObject> queue = new System.Collections.Generic.Queue<DependencyObject>();
			if (root != null)
				queue.Enqueue(root);
			while (queue.Count > 0)
			{
				DependencyObject current = queue.Dequeue();
				if (type.IsInstanceOfType(current))
					return current as Visual;
				int count = VisualTreeHelper.GetChildrenCount(current);
				for (int i = 0; i < count; i++)
					queue.Enqueue(VisualTreeHelper.GetChild(current, i));
			}
			return null;
		}
		#endregion
	}
}
