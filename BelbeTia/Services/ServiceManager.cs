using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Xml;
using BelbeTia.DWL;

namespace BelbeTia.Services
{
	/// <summary>
	/// The services catalogue (UserData\Services\services.xml beside the program): every supported
	/// game, whether it is installed here, and the patches listed for the installed ones.
	/// </summary>
	public class ServiceManager : INotifyPropertyChanged
	{
		private readonly string folder;
		private readonly ServiceList services = new ServiceList();
		private readonly ObservableCollection<PatchInfo> patches = new ObservableCollection<PatchInfo>();
		private bool isPatchInfoLoaded;
		private int pendingPatchChecks;

		public event ServiceChangedEventHandler ServiceAdded;
		public event ServiceChangedEventHandler ServiceRemoved;
		/// <summary>
		/// A service was found installed or no longer installed.
		/// </summary>
		public event ServiceChangedEventHandler ServiceChanged;
		public event EventHandler ServicesRefreshed;
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Reads the catalogue, detects the installed games and asks for their patches.
		/// </summary>
		public ServiceManager()
		{
			folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Path.Combine("UserData", "Services"));
			load();
			checkPatches();
		}

		public ServiceList Services
		{
			get { return services; }
		}

		/// <summary>
		/// The patches listed for the installed games.
		/// </summary>
		public ObservableCollection<PatchInfo> Patches
		{
			get { return patches; }
		}

		/// <summary>
		/// Every installed game's patch check has answered.
		/// </summary>
		public bool IsPatchInfoLoaded
		{
			get { return isPatchInfoLoaded; }
			private set
			{
				isPatchInfoLoaded = value;
				if (PropertyChanged != null)
					PropertyChanged(this, new PropertyChangedEventArgs("IsPatchInfoLoaded"));
			}
		}

		public Service GetFromID(int id)
		{
			foreach (Service service in services)
			{
				if (service.ID == id)
					return service;
			}
			return null;
		}

		public Service GetFromScope(string scope)
		{
			foreach (Service service in services)
			{
				if (service.Scope == scope)
					return service;
			}
			return null;
		}

		/// <summary>
		/// Scans for installed games again: reads the catalogue for services added or removed, and
		/// detects each game anew.
		/// </summary>
		public void Refresh()
		{
			List<Service> old = new List<Service>(services);
			load();
			foreach (Service service in old)
			{
				if (GetFromID(service.ID) == service)
					service.QuickDetect();
				else
					raise(ServiceRemoved, service);
			}
			if (ServicesRefreshed != null)
				ServicesRefreshed(this, EventArgs.Empty);
		}

		/// <summary>
		/// Adds the catalogue's services not yet known, keeps the known ones and drops the ones no
		/// longer listed.
		/// </summary>
		private void load()
		{
			XmlDocument catalogue = new XmlDocument();
			catalogue.Load(Path.Combine(folder, "services.xml"));
			List<Service> listed = new List<Service>();
			foreach (XmlElement entry in catalogue.DocumentElement.ChildNodes)
			{
				Service service = GetFromID(int.Parse(entry.GetAttribute("id")));
				if (service == null)
				{
					service = entry.Name == "game" ? new GameService(entry, folder) : new Service(entry, folder);
					service.QuickDetect();
					service.PropertyChanged += service_PropertyChanged;
					services.Add(service);
					raise(ServiceAdded, service);
				}
				listed.Add(service);
			}
			foreach (Service service in new List<Service>(services))
			{
				if (!listed.Contains(service))
				{
					service.PropertyChanged -= service_PropertyChanged;
					services.Remove(service);
				}
			}
		}

		private void service_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Installed")
				raise(ServiceChanged, (Service)sender);
		}

		private void raise(ServiceChangedEventHandler handler, Service service)
		{
			if (handler != null)
				handler(this, new ServiceChangedEventArgs(service));
		}

		#region Patches
		private void checkPatches()
		{
			List<Service> installed = new List<Service>();
			foreach (Service service in services)
			{
				if (service.Installed)
					installed.Add(service);
			}
			pendingPatchChecks = installed.Count;
			if (pendingPatchChecks == 0)
				IsPatchInfoLoaded = true;
			foreach (Service service in installed)
				new ServicePatcher(service).UpdateChecked += patcher_UpdateChecked;
		}

		/// <summary>
		/// The checks answer on the thread of the program's synchronization context, or on pool
		/// threads when it has none.
		/// </summary>
		private void patcher_UpdateChecked(ServicePatcher patcher)
		{
			lock (patches)
			{
				if (patcher.Info != null && !patcher.Info.IsNull)
					patches.Add(patcher.Info);
				if (--pendingPatchChecks == 0)
					IsPatchInfoLoaded = true;
			}
		}
		#endregion
	}
}
