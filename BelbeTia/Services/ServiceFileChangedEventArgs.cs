using System;

namespace BelbeTia.Services
{
	public class ServiceFileChangedEventArgs : EventArgs
	{
		private readonly Service service;
		private readonly string fileName;

		public ServiceFileChangedEventArgs(Service service, string fileName)
		{
			this.service = service;
			this.fileName = fileName;
		}

		public Service Service
		{
			get { return service; }
		}

		/// <summary>
		/// The file's name in the service's folder, e.g. ServiceImage.FileName.
		/// </summary>
		public string FileName
		{
			get { return fileName; }
		}
	}
}
