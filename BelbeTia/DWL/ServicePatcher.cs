using System;
using System.Configuration;
using System.Net;
using BelbeTia.Core.Diagnostics;
using BelbeTia.Services;

namespace BelbeTia.DWL
{
	/// <summary>
	/// Asks the patch list (appSettings "Services.PatchList") for a game's newest patch; Info holds the
	/// answer once UpdateChecked is raised (null when the list could not be read).
	/// </summary>
	public class ServicePatcher
	{
		public delegate void UpdateCheckedHandler(ServicePatcher patcher);

		private readonly Service service;
		private PatchInfo info;
		private bool isChecked;
		private UpdateCheckedHandler updateChecked;

		/// <summary>
		/// Raised once the check has answered; a handler added after that is called at once.
		/// </summary>
		public event UpdateCheckedHandler UpdateChecked
		{
			add
			{
				lock (this)
				{
					updateChecked += value;
					if (!isChecked)
						return;
				}
				value(this);
			}
			remove
			{
				lock (this)
					updateChecked -= value;
			}
		}

		/// <summary>
		/// Starts the check.
		/// </summary>
		public ServicePatcher(Service service)
		{
			this.service = service;
			WebClient client = new WebClient();
			client.DownloadStringCompleted += client_DownloadStringCompleted;
			client.DownloadStringAsync(new Uri(ConfigurationSettings.AppSettings["Services.PatchList"] + "?service=" + Uri.EscapeDataString(service.UniqueName)));
		}

		public PatchInfo Info
		{
			get { return info; }
		}

		private void client_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
		{
			((WebClient)sender).Dispose();
			if (e.Error != null)
				Log.Warning("Unable to check for a patch of " + service.UniqueName, e.Error);
			else
				info = new PatchInfo(service, e.Result);
			UpdateCheckedHandler handler;
			lock (this)
			{
				isChecked = true;
				handler = updateChecked;
			}
			if (handler != null)
				handler(this);
		}
	}
}
