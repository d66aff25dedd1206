/*
 * Shows a topmost popup with details of one server next to a screen rectangle. The nested Factory
 * and the static popup field keep a single popup at a time: Show does nothing unless the app is
 * ready, closes any previous popup, sets the rectangle and a ServerInfo that becomes the
 * DataContext, and places the window once it has loaded. Moving the mouse out starts a one-shot
 * timer that closes the popup after a second on the UI thread, and moving back in cancels it. The
 * buttons open the full server view, re-query the server or copy its address.
 */
using System;
using System.Windows.Controls;
using Comrade.SmartMatch;
using System.Windows.Input;
using System.Windows;
using BelbeTia.Services;
using BelbeTia.Controls.WPF;
using System.ComponentModel;
using System.Threading;
using System.Windows.Threading;
using BelbeTia.Core.Diagnostics;

namespace Comrade.UI.WPF.SmartMatch
{
	/// <summary>
	/// Interaction logic for ServerPopupWindow.xaml
	/// </summary>
	public partial class ServerPopupWindow : Window
	{

		public class Factory
		{
			public static void Show(BelbeTia.Services.Service service, string JoinIPAndPort, Rect rect)
			{
				if (App.State.ReadyState != ReadyState.Ready)
					return;

				if (popup != null)
					popup.Close();

				popup = new ServerPopupWindow();
				if (popup == null)
					return;

				popup.AttachRect = rect;
				popup.ServerInfo = new ServerInfo(service, string.Empty, JoinIPAndPort);
				// A window that has already loaded never raises Loaded again, so it is placed at
				// once.
				if (popup.IsLoaded)
					popup_Loaded(popup, null);
				else
					popup.Loaded += new RoutedEventHandler(popup_Loaded);

				popup.Show();
			}

			static void popup_Loaded(object sender, RoutedEventArgs e)
			{
				ServerPopupWindow w = sender as ServerPopupWindow;
				if (w == null)
					return;

				// The popup goes 5 px below the rect. If EnsureVisible moved it, it flips above:
				// rect Top 700, height 200 gives Top 495, so its bottom edge sits at 695.
				w.Left = w.AttachRect.Left;
				w.Top = w.AttachRect.Bottom + 5;
				// EnsureVisible changing Top is the sign that the spot below the rectangle did not
				// fit.
				SkinnedWindow.EnsureVisible(w);

				if (w.Top != (w.AttachRect.Bottom + 5))
				{
					w.Top = w.AttachRect.Top - 5 - w.ActualHeight;
					SkinnedWindow.EnsureVisible(w);
				}
			}

			public static void Hide()
			{
				if (popup == null)
					return;

				popup.hide();
			}
		}

		private Rect attachRect;
		static ServerPopupWindow popup = null;

		public ServerPopupWindow()
		{
			InitializeComponent();
			Topmost = true;
		}

		public Rect AttachRect
		{
			get { return attachRect; }
			set { attachRect = value; }
		}

		protected override void OnSourceInitialized(EventArgs e)
		{
			base.OnSourceInitialized(e);
		}

		ServerInfo serverInfo = null;
		public ServerInfo ServerInfo
		{
			get { return serverInfo; }
			set
			{
				// Assigning a new ServerInfo also clears timer, so a pending callback finds it
				// null and leaves the window open.
				if (serverInfo == value)
					return;

				timer = null;

				serverInfo = value;
				DataContext = serverInfo;
			}
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			// Clearing timer stops a pending callback from closing the window again. Clearing
			// popup makes Factory's Show and Hide treat no popup as open.
			timer = null;
			popup = null;
			base.OnClosing(e);
		}


		protected override void OnMouseLeave(MouseEventArgs e)
		{
			base.OnMouseLeave(e);
			hide();
		}

		protected override void OnMouseEnter(MouseEventArgs e)
		{
			// Disposing the timer cancels a close that was started when the mouse left.
			if (timer != null)
				timer.Dispose();
			timer = null;
			base.OnMouseEnter(e);
		}

		Timer timer = null;
		private void hide()
		{
			// A due time of 1000 ms with period -1 fires once. The callback runs on a thread-pool
			// thread.
			timer = new Timer(new TimerCallback(timer_Callback), null, 1000, -1);
		}

		delegate void VoidDelegate();
		private void timer_Callback(Object o)
		{
			// Close is marshalled to the window's dispatcher because the timer thread cannot touch
			// the window.
			if (timer != null)
				Dispatcher.Invoke(DispatcherPriority.Normal
					, new VoidDelegate(Close));
		}

		/// <summary>
		/// Moves the FileChanged handler to svc and builds a new ServerInfo that keeps the current
		/// address, so the bindings pick up the changed service.
		/// </summary>
		private void updateService(Service svc)
		{
			if (serverInfo != null)
			{
				serverInfo.Service.FileChanged -= new ServiceFileChangedEventHandler(service_FileChanged);
			}

			if (svc == null)
				return;

			svc.FileChanged += new ServiceFileChangedEventHandler(service_FileChanged);

			ServerInfo = new ServerInfo(svc, string.Empty, serverInfo.JoinIPAndPort);
		}

		private void timerHide_Tick(object sender, EventArgs e)
		{
			Close();
		}

		private void service_FileChanged(object sender, ServiceFileChangedEventArgs e)
		{
			// Only changes to the service image file are handled.
			if (e.FileName != ServiceImage.FileName)
				return;

			updateService((Service)sender);
		}

		private void info_Click(object sender, EventArgs e)
		{
			if (serverInfo == null)
				return;

			HomeWindow.ShowSmartMatchServer(serverInfo.Service, serverInfo.JoinIPAndPort);

			Close();
		}

		private void refresh_Click(object sender, EventArgs e)
		{
			serverInfo.Query(true);
		}

		private void copyIPAndPort_Click(object sender, EventArgs e)
		{
			try
			{
				// Passing true keeps the text on the clipboard after the app exits. Clipboard
				// access can throw when another process holds it, so a failure is logged as a
				// warning and not raised.
				System.Windows.Clipboard.SetDataObject(serverInfo.JoinIPAndPort, true);
			}
			catch (Exception ex)
			{
				Log.Warning("Clipboard copy failed.", ex);
			}
		}
	}
}
