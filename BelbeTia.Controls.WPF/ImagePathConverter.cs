using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BelbeTia.Controls.WPF
{
	/// <summary>
	/// Turns an image's path into an image that WPF can show.
	/// </summary>
	public static class ImagePathConverter
	{
		/// <summary>
		/// Returns the image at path: an absolute URI (http, file), a full file path, or a path
		/// relative to the program's own resources (pack://application:,,,/path). Returns null
		/// when there is no such image. A web image is downloaded in the background.
		/// </summary>
		public static ImageSource ImageSourceFromPath(string path)
		{
			if (string.IsNullOrEmpty(path))
				return null;

			try
			{
				Uri uri;
				if (!Uri.TryCreate(path, UriKind.Absolute, out uri))
					uri = new Uri("pack://application:,,,/" + path.TrimStart('/', '\\').Replace('\\', '/'), UriKind.Absolute);

				BitmapImage image = new BitmapImage();
				image.BeginInit();
				image.UriSource = uri;
				// The file is read at once and not held open.
				image.CacheOption = BitmapCacheOption.OnLoad;
				image.EndInit();
				return image;
			}
			catch (Exception)
			{
				return null;
			}
		}
	}
}
