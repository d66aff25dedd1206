using System.Drawing;
using System.IO;

namespace BelbeTia.Services
{
	/// <summary>
	/// A game's picture, one of its files (see Service.GetFilePath).
	/// </summary>
	public class ServiceImage
	{
		public enum ServiceImageView
		{
			Wide,
		}

		/// <summary>
		/// The name of the picture among the service's files.
		/// </summary>
		public static readonly string FileName = "image.png";

		/// <summary>
		/// The service's picture, or null when it has none.
		/// </summary>
		public static Image LoadImage(Service service, ServiceImageView view)
		{
			string path = service.GetFilePath(FileName);
			return File.Exists(path) ? Image.FromFile(path) : null;
		}
	}
}
