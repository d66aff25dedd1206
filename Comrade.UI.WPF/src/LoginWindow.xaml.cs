using System;
using System.Windows;
using System.Windows.Input;
using BelbeTia.Controls.WPF;
using BelbeTia.Core.Win32;

namespace Comrade.UI.WPF
{
	/// <summary>
	///     Interaction logic for LoginWindow.xaml
	/// </summary>
	public partial class LoginWindow : SkinnedWindow
	{
		// static commands for skin switching and GC
		public static RoutedCommand SkinSwitchCmd = new RoutedCommand();
		/// <summary>
		/// Bound in the window's command bindings, and always allowed to run.
		/// </summary>
		public static RoutedCommand GarbageCollectCmd = new RoutedCommand();

		/*
		 * Constructor.
		 */

		public LoginWindow()
		{
			// Initialize.
			InitializeComponent();

			// Hook loaded so we can detect the monitor and center us.
			Loaded += LoginWindow_Loaded;
		}

		/*
		 * Hide when minimized if configured to.
		 */

		protected override void OnStateChanged(EventArgs e)
		{
			base.OnStateChanged(e);

			// Check the new state.
			if (WindowState == WindowState.Minimized && Options.Instance.HideWhenMinimized)
			{
				// Hide.
				Hide();
				// Hidden windows are also dropped from the taskbar, so restoring needs some other
				// way to set WindowState back to Normal.
				ShowInTaskbar = false;
			}

			// Normal state shows the window and restores the taskbar entry, undoing the hide
			// above.
			if (WindowState == WindowState.Normal)
			{
				// Show.
				Show();
				ShowInTaskbar = true;
			}
		}

		/*
		 * Skin switch command.
		 */

		private void SkinSwitchCmdExecuted(object target, ExecutedRoutedEventArgs e)
		{
		}

		private void SkinSwitchCmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Skin switching is always disabled, so the empty handler is never reached.
			e.CanExecute = false;
		}

		/*
		 * Close command.
		 */

		private void CanExecuteCloseCommand(object sender, CanExecuteRoutedEventArgs e)
		{
			// Close is only offered while the application allows exiting.
			e.CanExecute = ApplicationState.Instance.CanExitApplication();
		}

		private void ExecutedCloseCommand(object sender, ExecutedRoutedEventArgs e)
		{
			Close();
		}

		/*
		 * Garbage collect methods.
		 */

		private void GarbageCollectCmdExecuted(object target, ExecutedRoutedEventArgs e)
		{
			GC.Collect();
			// The second collection frees objects whose finalizers ran during the wait.
			GC.WaitForPendingFinalizers();
			GC.Collect();
		}

		private void GarbageCollectCmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
		}

		/*
		 * Quick helpers
		 */

		private void skinSwitch()
		{
			BelbeTia.Controls.WPF.Skinning.NextSkin();
		}

		/*
		 * Event handler for when the app actually loads
		 */

		private void LoginWindow_Loaded(Object sender, RoutedEventArgs e)
		{
			// Makes MonitorFromPoint fall back to the primary monitor when the point lies on no
			// display.
			const uint MONITOR_DEFAULTTOPRIMARY = 1;

			// Unhook the event now..
			Loaded -= LoginWindow_Loaded;

			// Decide where to center the window.
			var pos = new POINT2();
			pos.x = (int) Left;
			pos.y = (int) Top;

			// Check the options to see if we have a specific start location.
			if (Options.Instance.StartLocation.X > 0)
			{
				// Only positive saved coordinates override the current ones, so 0 or a negative
				// value keeps the window's own Left/Top.
				pos.x = Options.Instance.StartLocation.X;
			}
			if (Options.Instance.StartLocation.Y > 0)
			{
				pos.y = Options.Instance.StartLocation.Y;
			}

			// The monitor is chosen from that point, then the window is centred on its work area,
			// not exactly at the point.
			var display = Win32Helper.MonitorFromPoint(pos, MONITOR_DEFAULTTOPRIMARY);
			if (display != IntPtr.Zero)
			{
				// Get the monitor info.
				var info = MONITORINFO.Create();
				if (Win32Helper.GetMonitorInfo(display, ref info))
				{
					// Figure out the center of the screen.
					var x = (info.rcWork.Width/2) + info.rcWork.left;
					var y = (info.rcWork.Height/2) + info.rcWork.top;

					// Center.
					Left = x - (ActualWidth/2);
					Top = y - (ActualHeight/2);

					// Make sure we're visible.
					EnsureVisible();
				}
			}
		}
	}
}
