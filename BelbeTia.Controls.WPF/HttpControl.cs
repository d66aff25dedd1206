using System;
using System.ComponentModel;
using System.Net;
using System.Windows;
using System.Windows.Controls;

namespace BelbeTia.Controls.WPF
{
	/// <summary>
	/// A control that shows what it downloads from Source (an http, https or file URI). Setting
	/// Source starts the download and drops the one under way; a null Source clears the control.
	/// The download runs in the background and its end is handed to the derived control on the
	/// control's own thread.
	/// </summary>
	public abstract class HttpControl : ContentControl
	{
		public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(Uri), typeof(HttpControl),
			new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnSourceChanged)));

		private WebClient client = null;

		public Uri Source
		{
			get { return (Uri)GetValue(SourceProperty); }
			set { SetValue(SourceProperty, value); }
		}

		private static void OnSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((HttpControl)d).download((Uri)e.NewValue);
		}

		private void download(Uri source)
		{
			if (client != null)
			{
				client.DownloadDataCompleted -= client_DownloadDataCompleted;
				client.CancelAsync();
				client.Dispose();
				client = null;
			}

			Content = null;
			OnLoading(source);
			if (source == null)
				return;

			client = new WebClient();
			client.DownloadDataCompleted += client_DownloadDataCompleted;
			client.DownloadDataAsync(source, source);
		}

		private void client_DownloadDataCompleted(object sender, DownloadDataCompletedEventArgs e)
		{
			// The events of a download that was dropped meanwhile are let go.
			if (sender != client || e.Cancelled)
				return;
			client.Dispose();
			client = null;

			OnDownloaded((Uri)e.UserState, e.Error == null ? e.Result : null, e.Error);
		}

		/// <summary>
		/// Called when Source changes, with the new one (null when the control is cleared).
		/// </summary>
		protected abstract void OnLoading(Uri source);

		/// <summary>
		/// Called when the download from source ends, with the bytes it gave or the error that
		/// stopped it.
		/// </summary>
		protected abstract void OnDownloaded(Uri source, byte[] data, Exception error);
	}
}
