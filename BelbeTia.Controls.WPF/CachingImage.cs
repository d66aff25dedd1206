using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BelbeTia.Controls.WPF
{
	/// <summary>
	/// An image that keeps showing the image it has while a new one is downloaded: Image is the
	/// image asked for, and Source takes it once it is ready. An image that fails to download
	/// leaves the old one in place; clearing Image clears the control.
	/// </summary>
	public class CachingImage : Image
	{
		public static readonly DependencyProperty ImageProperty = DependencyProperty.Register("Image", typeof(ImageSource), typeof(CachingImage),
			new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnImageChanged)));

		public ImageSource Image
		{
			get { return (ImageSource)GetValue(ImageProperty); }
			set { SetValue(ImageProperty, value); }
		}

		private static void OnImageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			CachingImage control = (CachingImage)d;
			BitmapSource old = e.OldValue as BitmapSource;
			if (old != null && !old.IsFrozen)
				old.DownloadCompleted -= control.image_DownloadCompleted;

			BitmapSource bitmap = e.NewValue as BitmapSource;
			if (bitmap != null && !bitmap.IsFrozen && bitmap.IsDownloading)
				bitmap.DownloadCompleted += control.image_DownloadCompleted;
			else
				control.Source = (ImageSource)e.NewValue;
		}

		private void image_DownloadCompleted(object sender, EventArgs e)
		{
			((BitmapSource)sender).DownloadCompleted -= image_DownloadCompleted;
			if (sender == Image)
				Source = Image;
		}
	}
}
