/*
 * Keeps one observable list of game entries, merging installed games, download queue records,
 * available patches and owned products fetched asynchronously, and runs installers one at a time.
 * Initialize fills the list and hooks collection events, and the handlers then keep it in step
 * with later changes. Patches attach to the entry of their service and may start a download or
 * raise a notice. LaunchInstaller only marks an entry as waiting. startNextInstall launches the
 * first waiting entry, and the exit handler re-detects the service and then calls EndInstall,
 * which starts the next one. Close unhooks everything and empties the list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using UACComrade;
using BelbeTia.Core;
using BelbeTia.Core.Diagnostics;
using BelbeTia.Core.Win32;
using BelbeTia.Downloader;
using BelbeTia.Services;

using Comrade.RetailProducts;
using Comrade.Reactions;


namespace Comrade.DigitalLibrary
{
	/// <summary>
	/// Serves as a bindable model: the UI reads Items and listens for IsInitialized and
	/// InstallingItem changes.
	/// </summary>
	public class DigitalLibraryManager : 
		INotifyPropertyChanged
	{
		/// <summary>
		/// Lets WaitForLaunchThread hand UpdateInstallState to the synchronizing object's thread
		/// through Invoke.
		/// </summary>
		private delegate void UpdateDelegate(DigitalItem item);

		/// <summary>
		/// An entry may hold any mix of a ServiceItem, a Record, a Product and PatchInfo, so one
		/// game can show up through any of its sources.
		/// </summary>
		private ObservableCollection<DigitalItem>	_items			= new ObservableCollection<DigitalItem>();
		private PropertyChangedEventHandler _propertyChanged;

		/// <summary>
		/// Non-null only while an installer is running; IsInstalling is derived from it, which
		/// keeps installs one at a time.
		/// </summary>
		private Process											_installProcess;
		private ProductManager							_productManager;
		private Queue												_queue;
		/// <summary>
		/// Static, so every manager shares it; it is created lazily in UACLaunch and released in
		/// WireEvents(false) or when a launch fails.
		/// </summary>
		private static IUACActions					_uacActions;
		private Thread											_waitForLaunchThread;

		private bool		_isInitialized;
		private DigitalItem	_installingItem;
		/// <summary>
		/// True while an owned-products request is outstanding, so AddOwnedItems never starts a
		/// second one.
		/// </summary>
		private bool		_refreshing;

		public event PropertyChangedEventHandler PropertyChanged
		{
			// Synchronized locks on the instance, so subscribing from several threads cannot lose
			// a handler.
			[System.Runtime.CompilerServices.MethodImplAttribute(
				System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add 
			{ 
				_propertyChanged += value; 
			}
			[System.Runtime.CompilerServices.MethodImplAttribute(
				System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove 
			{ 
				_propertyChanged -= value; 
			}
		}

		public bool	IsInitialized
		{
			get
			{
				return _isInitialized;
			}
			private set
			{
				_isInitialized = value;
				NotifyPropertyChanged("IsInitialized");
			}
		}

		public DigitalItem	InstallingItem
		{
			get
			{
				return _installingItem;
			}
			// Moving the installing role sets the previous entry back to Idle and the new one to
			// Installing. Setting null only resets the previous entry. Assigning the same entry
			// does nothing and raises no notification.
			private set
			{
				if(_installingItem == value)
					return;
				if(_installingItem != null)
					_installingItem.InstallState = DigitalItem.InstallStateEnum.Idle;
				_installingItem = value;
				if(_installingItem != null)
					_installingItem.InstallState = DigitalItem.InstallStateEnum.Installing;
				NotifyPropertyChanged("InstallingItem");
			}
		}

		private bool	IsInstalling
		{
			get
			{
				return _installProcess != null;
			}
		}

		public ObservableCollection<DigitalItem>	Items
		{
			get
			{
				return _items;
			}
		}

		/// <summary>
		/// True only on Windows 7 or Vista as reported by OSInformation; every other version gives
		/// false.
		/// </summary>
		public bool	NeedUAC
		{
			get
			{
				return
					OSInformation.OSVersion == OSInformation.OS.Win7 ||
					OSInformation.OSVersion == OSInformation.OS.WinVista;
			}
		}

		/// <summary>
		/// Each early return leaves IsInitialized false, so the call can be made again once patch
		/// info has loaded. IsInitialized must be set before AddOwnedItems, because that method
		/// returns at once while uninitialized.
		/// </summary>
		public void Initialize()
		{
			if(ApplicationState.Instance == null || IsInitialized)
				return;
			_productManager = new ProductManager();
			_queue = Queue.Instance;
			if(App.ServiceManager == null)
				return;
			if(!App.ServiceManager.IsPatchInfoLoaded)
				return;
			// The events are wired first, so that a patch download started while the games are added comes in.
			// The downloads come before the games, so that a finished patch download is found on its own item
			// when its game is added, and the game's patch notice is raised.
			WireEvents(true);
			AddDownloadRecords(_queue.Records);
			AddInstalledServiceItems(ApplicationState.Instance.ServiceCollections.InstalledGames);
			IsInitialized = true;
			AddOwnedItems();
		}

		/// <summary>
		/// Fields are cleared directly rather than through the setters, so no PropertyChanged is
		/// raised and the installing entry's state is not reset.
		/// </summary>
		public void Close()
		{
			WireEvents(false);
			_isInitialized = false;
			if(_productManager != null)
				_productManager.GetOwnedProductsCompleted -= new ProductManager.OwnedProductsEventHandler(productManager_GetOwnedProductsCompleted);
			_productManager = null;
			// A request still running when closing never completes here, so it no longer holds back the next one.
			_refreshing = false;
			_queue = null;
			_items.Clear();
			_installingItem = null;
			_installProcess = null;
		}

		public void Refresh()
		{
			AddOwnedItems();
		}

		/// <summary>
		/// Hooking needs _queue and ApplicationState.Instance to be set, which Initialize ensures.
		/// Unhooking also stops the wait thread, closes the installer process and releases the
		/// shared COM object.
		/// </summary>
		public void WireEvents(bool hook)
		{
			if(hook)
			{
				ApplicationState.Instance.ServiceCollections.InstalledGames.CollectionChanged += new NotifyCollectionChangedEventHandler(InstalledGames_CollectionChanged);
				_queue.Records.CollectionChanged += new NotifyCollectionChangedEventHandler(Records_CollectionChanged);
				if (App.ServiceManager != null)
				{
					App.ServiceManager.Patches.CollectionChanged += new NotifyCollectionChangedEventHandler(Patches_CollectionChanged);
				}
			}
			else
			{
				ApplicationState.Instance.ServiceCollections.InstalledGames.CollectionChanged -= new NotifyCollectionChangedEventHandler(InstalledGames_CollectionChanged);
				if(_queue != null)
					_queue.Records.CollectionChanged -= new NotifyCollectionChangedEventHandler(Records_CollectionChanged);
				if (App.ServiceManager != null)
				{
					App.ServiceManager.Patches.CollectionChanged -= new NotifyCollectionChangedEventHandler(Patches_CollectionChanged);
				}
				if(_waitForLaunchThread != null && _waitForLaunchThread.IsAlive)
				{
					CancelWaitThread();
					_waitForLaunchThread = null;
				}
				if(_installProcess != null)
				{
					try
					{
						_installProcess.Close();
					}
					catch{}
					_installProcess = null;
				}
				// Because _uacActions is static, releasing it here also takes it away from any
				// other manager instance.
				if(_uacActions != null)
				{
					try
					{
						Marshal.ReleaseComObject(_uacActions);
					}
					catch{}
					_uacActions = null;
				}
			}
		}

		/// <summary>
		/// Only Add and Remove are handled; Replace and Reset leave the entries' patches unchanged.
		/// </summary>
		void Patches_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					if (e.NewItems != null)
					{
						foreach (Object item in e.NewItems)
						{
							this.handleNewPatch((PatchInfo)item);
						}
					}
					break;
				case NotifyCollectionChangedAction.Remove:
					if (e.OldItems != null)
					{
						foreach (Object item in e.OldItems)
						{
							this.handleRemovePatch((PatchInfo)item);
						}
					}
					break;
			}
		}


		/// <summary>
		/// Does nothing unless auto-patching is on for the patch's service. If no entry exists for
		/// that service, the patch is handled as removed. Example: a patch with FilePlanetID 42
		/// arrives while record 42 sits in its own entry; the game's entry takes that record and
		/// the separate entry is dropped. If there is no record yet, the download is started. A
		/// finished record raises a ready notice instead. A patch with no file ID only raises a
		/// plain patch notice.
		/// </summary>
		private void handleNewPatch(PatchInfo pi)
		{
			if (App.ProfileOptions != null && App.ProfileOptions.ServiceOptions[pi.Service].AutoPatch)
			{
				DigitalItem item = this.Find(pi.Service);
				if (item == null)
				{
					this.handleRemovePatch(pi);
					return;
				}
				item.PatchInfo = pi;
				if (pi.FilePlanetID > 0)
				{
					DigitalItem downloadItem = this.Find(pi.FilePlanetID);
					if (downloadItem != null && downloadItem != item)
					{
						item.Record = downloadItem.Record;
						this._items.Remove(downloadItem);
					}
					if (item.Record == null)
					{
						ApplicationState.Instance.StartDownload(pi.FilePlanetID);
						// Returns early because there is no record yet whose state could be
						// checked.
						return;
					}
					else if (item.Record.State == Record.DownloadState.dsFinished)
					{
						ApplicationState.Instance.Notices.Add(
							PatchReadyNotice.CreateNotice(item, new ActivatePatchNoticeDelegate(ApplicationState.PatchNoticeAction)));
					}
				}
				else
				{
					ApplicationState.Instance.Notices.Add(
						PatchNotice.CreateNotice(pi, new ActivatePatchNoticeDelegate(ApplicationState.PatchNoticeAction)));
				}
			}
		}

		/// <summary>
		/// Clears the entry's record and patch and sends a waiting entry back to Idle. The download
		/// is removed only when auto-patching is on, but both notice kinds are always removed.
		/// </summary>
		private void handleRemovePatch(PatchInfo pi)
		{
			DigitalItem existingPatchItem = this.Find(pi.Service);
            if (existingPatchItem != null)
            {
                existingPatchItem.Record = null;
                existingPatchItem.PatchInfo = null;
                if (existingPatchItem.InstallState == DigitalItem.InstallStateEnum.WaitingToInstall)
                    existingPatchItem.InstallState = DigitalItem.InstallStateEnum.Idle;
            }
			
			if (App.ProfileOptions != null && App.ProfileOptions.ServiceOptions[pi.Service].AutoPatch)
			{
				if (pi.FilePlanetID > 0)
				{
					ApplicationState.RemoveDownload(pi.FilePlanetID);
				}
			}
			
			App.Notices.Remove(typeof(PatchNotice), pi);
			App.Notices.Remove(typeof(PatchReadyNotice), pi);
		}

		protected void NotifyPropertyChanged(String property)
		{
			if (_propertyChanged != null)
			{
				_propertyChanged(this, new PropertyChangedEventArgs(property));
			}
		}

		#region Events
		/// <summary>
		/// On Remove, every entry for the removed service item is refreshed. The first one whose
		/// service is no longer installed and that has no product is dropped. It is removed after
		/// the loop so the enumeration is not disturbed.
		/// </summary>
		private void InstalledGames_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			switch(e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					AddInstalledServiceItems(e.NewItems);
					break;
				case NotifyCollectionChangedAction.Remove:
					foreach(ServiceItem oldItem in e.OldItems)
					{
						DigitalItem existingDigitalItem = null;
						foreach (DigitalItem item in _items)
						{
							if (item.ServiceItem != null 
								&& item.ServiceItem.Equals(oldItem))
							{
								item.UpdateState();
								if (!oldItem.Service.Installed &&
									item.Product == null)
								{
									existingDigitalItem = item;
									break;
								}
							}
						}

						if (existingDigitalItem != null)
							_items.Remove(existingDigitalItem);
					}
					break;
				case NotifyCollectionChangedAction.Reset:
					// Reset removals are collected first, because removing from the collection
					// while enumerating it would throw. Owned entries and entries with a download
					// are kept, then the full installed list is merged back in.
					List<DigitalItem> toRemove = new List<DigitalItem>();
					foreach(DigitalItem item in _items)
					{
						if(item.ServiceItem != null &&
							!item.ServiceItem.Service.Installed &&
							item.Record == null)
						{
							if(item.Product == null || !item.Product.Owned)
								toRemove.Add(item);
						}
					}
					foreach(DigitalItem item in toRemove)
					{
						_items.Remove(item);
					}
					AddInstalledServiceItems(ApplicationState.Instance.ServiceCollections.InstalledGames);
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Add attaches the new records and then asks for owned products again; that request is
		/// skipped if one is already running.
		/// </summary>
		private void Records_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			switch(e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					AddDownloadRecords(e.NewItems);
					AddOwnedItems();
					break;
				case NotifyCollectionChangedAction.Remove:
					foreach(Record record in e.OldItems)
					{
						foreach(DigitalItem item in _items)
						{
							if(item.Record == record)
							{
								// An entry kept alive only by this record, with no product and no
								// installed service, is dropped. The break below ends the
								// enumeration right after the removal.
								if(item.Product == null)
								{
									if(item.ServiceItem == null || !item.ServiceItem.Service.Installed)
										_items.Remove(item);
								}
								item.Record = null;
								// An item waiting to install has nothing left to install without its download.
								if(item.InstallState == DigitalItem.InstallStateEnum.WaitingToInstall)
									item.InstallState = DigitalItem.InstallStateEnum.Idle;
								break;
							}
						}
					}
					break;
				case NotifyCollectionChangedAction.Reset:
					// Reset detaches every record but keeps the entries, since they may still
					// stand for installed or owned games.
					foreach(DigitalItem item in _items)
					{
						item.Record = null;
						if(item.InstallState == DigitalItem.InstallStateEnum.WaitingToInstall)
							item.InstallState = DigitalItem.InstallStateEnum.Idle;
					}
					break;
				default:
					break;
			}
		}
		#endregion

		#region Helpers
		/// <summary>
		/// An existing matching entry is reused, taking the new ServiceItem object if it differs.
		/// Then the first patch for the same service is applied, which is how a patch that arrived
		/// earlier reaches a newly installed game.
		/// </summary>
		private void AddInstalledServiceItems(System.Collections.IList list)
		{
			if(list == null)
				return;
			foreach(ServiceItem serviceItem in list)
			{
				DigitalItem item = Find(serviceItem);
				if(item == null)
				{
					item = new DigitalItem();
					item.ServiceItem = serviceItem;
					_items.Add(item);
				}
				else if(item.ServiceItem != serviceItem)
					item.ServiceItem = serviceItem;
				// Is there a patch waiting for this added games?
				if (item.ServiceItem != null)
				{
					foreach (PatchInfo pi in App.ServiceManager.Patches)
					{
						if (pi.Service == item.ServiceItem.Service)
						{
							this.handleNewPatch(pi);
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// An auto download marked for deletion is skipped. A record whose file ID belongs to a
		/// patch goes to that service's entry; otherwise it goes to an entry that matches the
		/// record. An entry holds one record, so a second, different record for it is removed from
		/// the downloads. Example: record 42, patch for service S with FilePlanetID 42, entry for S
		/// present, so the entry gets the patch and the record.
		/// </summary>
		private void AddDownloadRecords(System.Collections.IList list)
		{
			if(list == null)
				return;
			foreach(Record record in list)
			{
				if(record.IsAutoDownload && record.MarkedForDeletion)
					continue;
				DigitalItem item = null;
				PatchInfo patch = this.FindPatch(record.FileID);
                if(patch != null)
                {
                    item = Find(patch.Service);
                    if (item != null)
                    {
                        item.PatchInfo = patch;
                    }
                }

                if (item == null)
                {
                    item = Find(record);
                }

				if(item == null)
				{
					item = new DigitalItem();
					item.Record = record;
					_items.Add(item);
				}
				else if(item.Record == null)
					item.Record = record;
				else if(item.Record != record)
					ApplicationState.RemoveDownload(record.FileID);
				if(item.ServiceItem == null)
					item.ServiceItem = GetServiceItem(record.FileID);
				handleEULA(item);
			}
		}

		/// <summary>
		/// Linear search returning the first patch with this file ID, or null when there is no
		/// service manager or no match.
		/// </summary>
		public PatchInfo FindPatch(int fileID)
		{
			if (App.ServiceManager == null) {return null;}
			foreach (PatchInfo pi in App.ServiceManager.Patches)
			{
				if (pi.FilePlanetID == fileID)
				{
					return pi;
				}
			}
			return null;
		}

		/// <summary>
		/// _productManager is non-null here because _isInitialized only becomes true after
		/// Initialize creates it. The handler is subscribed for each request and removes itself on
		/// completion.
		/// </summary>
		private void AddOwnedItems()
		{
			if (_refreshing ||
					!_isInitialized)
			{
				return;
			}
			_refreshing = true;
			_productManager.GetOwnedProductsCompleted += new ProductManager.OwnedProductsEventHandler(productManager_GetOwnedProductsCompleted);
			_productManager.GetOwnedProductsAsync(ApplicationState.Instance.Connection.GetLoginTicket());
			return;
		}
		/// <summary>
		/// The handler unsubscribes from the sender, which can be an older manager than the current
		/// _productManager. On error only the refresh guard is cleared. Otherwise each product is
		/// merged into a matching entry or a new one.
		/// </summary>
		private void productManager_GetOwnedProductsCompleted(object sender, ProductManager.OwnedProductsEventArgs e)
		{
			((ProductManager)sender).GetOwnedProductsCompleted -= new ProductManager.OwnedProductsEventHandler(productManager_GetOwnedProductsCompleted);
			_refreshing = false;
			if (e.Error)
				return;
			foreach(Product product in e.OwnedProducts)
			{
				DigitalItem item = Find(product);
				if(item == null)
				{
					item = new DigitalItem();
					item.Product = product;
					_items.Add(item);
				}
				else
				{
					item.Product = product;
				}
				if(item.ServiceItem == null)
					item.ServiceItem = GetServiceItem(product.FileID);
			}
		}

		/// <summary>
		/// Asks the UI to show the game's licence screen while its download is waiting for
		/// acceptance.
		/// </summary>
		private void handleEULA(DigitalItem item)
		{
			if (item.Record != null
				&& item.Record.State == Record.DownloadState.dsPendingEULA)
			{
				UIEvents.OnShowUI(UIEvents.UIScreen.ShowGameEULA, item);
			}
		}

		/// <summary>
		/// Uses the first service that accepts the decimal file ID, for example "42" for 42, and
		/// wraps it in a new ServiceItem on every call.
		/// </summary>
		private ServiceItem GetServiceItem(int fileID)
		{
			string fileIDString = fileID.ToString();
			foreach(Service service in ApplicationState.Instance.ServiceManager.Services)
			{
				if(service.FileIDMatch(fileIDString))
					return new ServiceItem(service);
			}
			return null;
		}
		#endregion

		#region Find
		/// <summary>
		/// Each Find overload returns the first entry in list order that matches, or null.
		/// </summary>
		public DigitalItem Find(int fileID)
		{
			foreach(DigitalItem item in _items)
			{
				if(item.Matches(fileID))
					return item;
			}
			return null;
		}

		public DigitalItem Find(Record record)
		{
			foreach(DigitalItem item in _items)
			{
				if(item.Matches(record))
					return item;
			}
			return null;
		}

		private DigitalItem Find(Product product)
		{
			foreach(DigitalItem item in _items)
			{
				if(item.Matches(product))
					return item;
			}
			return null;
		}

		public DigitalItem Find(ServiceItem serviceItem)
		{
			foreach(DigitalItem item in _items)
			{
				if(item.Matches(serviceItem))
					return item;
			}
			return null;
		}

		/// <summary>
		/// Compares Service references with ==, unlike the overloads that use Matches.
		/// </summary>
		public DigitalItem Find(Service service)
		{
			foreach(DigitalItem item in _items)
			{
				if(item.ServiceItem != null && item.ServiceItem.Service == service)
					return item;
			}
			return null;
		}
		#endregion

		/// <summary>
		/// Only an Idle entry whose record names a downloaded file is queued. Installing happens
		/// later in startNextInstall.
		/// </summary>
		public void LaunchInstaller(DigitalItem item)
		{
			if(item.Record == null || string.IsNullOrEmpty(item.Record.Filename))
				return;
			if(item.InstallState != DigitalItem.InstallStateEnum.Idle)
				return;
			item.InstallState = DigitalItem.InstallStateEnum.WaitingToInstall;
			startNextInstall();
		}

		/// <summary>
		/// Waiting entries stay queued while an install runs or the app is not Ready. They are
		/// picked up on the next LaunchInstaller or EndInstall call, in list order.
		/// </summary>
		private void startNextInstall()
		{
			if(IsInstalling || App.ReadyState != ReadyState.Ready)
				return;
			DigitalItem item = null;
			foreach(DigitalItem nextInstallItem in _items)
			{
				if(nextInstallItem.InstallState == DigitalItem.InstallStateEnum.WaitingToInstall)
				{
					item = nextInstallItem;
					break;
				}
			}
			if(item == null)
				return;
			// The start metric is sent only when the record's stored "Metrics" value is not
			// already InstallStarted, so relaunching does not report it twice.
			if(item.Record.GetDWord("Metrics", 0) != (int)DownloadProgress.InstallStarted)
				ApplicationState.Instance.UpdateMetrics(item.Record, DownloadProgress.InstallStarted);
			item.PreInstallProcessing();
			InstallingItem = item;

			// Launch the install
			NormalLaunch();
		}

		/// <summary>
		/// The run file is shell-opened from the record's directory. Exited is raised on the
		/// synchronizing object's thread, so installProcess_Exited runs there. If starting fails,
		/// an error metric is sent and EndInstall moves on to the next waiting entry.
		/// </summary>
		private void NormalLaunch()
		{
			_installProcess = new Process();
			_installProcess.StartInfo.UseShellExecute = true;
			_installProcess.StartInfo.FileName = Path.Combine(InstallingItem.Record.Directory, InstallingItem.Record.GetRunFilePath());
			_installProcess.StartInfo.Verb = "open";
			_installProcess.StartInfo.Arguments = InstallingItem.GetInstallCommandline();
			_installProcess.EnableRaisingEvents = true;
            _installProcess.SynchronizingObject = ApplicationState.Instance.SynchronizingObject;
			_installProcess.Exited += new EventHandler(installProcess_Exited);
			try
			{
				_installProcess.Start();
			}
			catch(Exception e)
			{
				Log.Warning("Unable to launch installer file: " + InstallingItem.Record.Directory + InstallingItem.Record.Filename, e);
				ApplicationState.Instance.UpdateMetrics(InstallingItem.Record, DownloadProgress.InstallErrored);
				_installProcess.Exited -= new EventHandler(installProcess_Exited);
				EndInstall(InstallingItem);
			}
		}

		/// <summary>
		/// Setting InstallingItem to null sends the finished entry back to Idle through the setter,
		/// and the next waiting entry then starts.
		/// </summary>
		internal void EndInstall(DigitalItem item)
		{
			if (_installProcess != null)
			{
				_installProcess.Close();
				_installProcess.Exited -= new EventHandler(installProcess_Exited);
				_installProcess = null;
			}
			InstallingItem = null;
			startNextInstall();
		}

		private void installProcess_Exited(object sender, EventArgs e)
		{
			UpdateInstallState(InstallingItem);
		}

		/// <summary>
		/// Creates the elevated COM object once and reuses it. If that object reports an install
		/// already running, this install ends. Otherwise the launch is handed to it and a thread
		/// waits for the result. Any failure releases the object, cancels the wait and ends the
		/// install.
		/// </summary>
		private void UACLaunch()
		{
			try
			{
				if(_uacActions == null)
				{
					_uacActions = (IUACActions)(Win32Helper.LaunchElevatedCOMObject(
						new Guid("65427536-1A4D-4fd1-B000-4D6D8E3E7EAD"),
						new Guid("7EC66E8C-4B8B-4128-9A79-7955DB02B1C1")));
				}
				if (_uacActions.GetLaunchResult() == LaunchResult.AlreadyRunning) {
					Log.Error(String.Format("We are trying to launch a game: {0}, but the UAC code is already processing an install.",
						InstallingItem.Name));
					EndInstall(InstallingItem);
					return;
				}
				_uacActions.LaunchGame(Path.Combine(InstallingItem.Record.Directory, InstallingItem.Record.GetRunFilePath()),
					InstallingItem.GetInstallCommandline());
				if (_waitForLaunchThread == null) {
					_waitForLaunchThread = new Thread(new ParameterizedThreadStart(WaitForLaunchThread));
				}
				_waitForLaunchThread.Start(_uacActions);
			}
			catch(Exception excp)
			{
				Log.Error("Unable to Launch game installer.", excp);
				if(_uacActions != null)
				{
					Marshal.ReleaseComObject(_uacActions);
					_uacActions = null;
				}
				if(_waitForLaunchThread != null)
					CancelWaitThread();
				EndInstall(InstallingItem);
			}
		}


		/// <summary>
		/// Runs on the wait thread and blocks in WaitForLaunchResult. On success it sends
		/// UpdateInstallState to the synchronizing object's thread. If waiting throws, it only
		/// logs.
		/// </summary>
		private void WaitForLaunchThread(object data)
		{
			LaunchResult	lr = LaunchResult.Unknown;
			if (!(data is IUACActions)) {return;}
			IUACActions uacCom = (IUACActions)data;
			if(uacCom == null)
				return;
			try
			{
				lr = uacCom.WaitForLaunchResult();
				Log.Verbose("WaitForLaunchResult exited and result: " + lr.ToString());
				string	s = string.Format("Exit Code: {0}", uacCom.GetExitCode());
				Log.Verbose(s);
			}
			catch(Exception excp)
			{
				Log.Error("Error waiting for uacCom.WaitForLaunchResult()", excp);
				return;
			}
			if (ApplicationState.Instance.SynchronizingObject.InvokeRequired)
			{
				UpdateDelegate d = new UpdateDelegate(UpdateInstallState);
				object[] args = { InstallingItem };
				ApplicationState.Instance.SynchronizingObject.Invoke(d, args);
			}
			else
			{
				UpdateInstallState(InstallingItem);
			}
		}

		/// <summary>
		/// With a COM object present it asks that object to stop waiting, so the thread can return
		/// by itself. Without one, it aborts the thread. Any exception is swallowed.
		/// </summary>
		private void CancelWaitThread()
		{
			
			if(_waitForLaunchThread == null)
				return;
			try
			{
				if(_waitForLaunchThread.IsAlive)
				{
					if(_uacActions != null)
					{
						_uacActions.CancelWaitForLaunchResult();
					}
					else
					{
						_waitForLaunchThread.Abort();
						_waitForLaunchThread = null;
					}
				}
			}
			catch(Exception)
			{
				return;
			}
		}

		/// <summary>
		/// QuickDetect runs before the metrics so that Installed reflects the result of the
		/// installer. EndInstall comes first, so the next queued install can start before this
		/// one's outcome is reported. A failed silent install is also shown to the user.
		/// </summary>
		private void UpdateInstallState(DigitalItem item)
		{
			if(item != null && item.ServiceItem != null)
				item.ServiceItem.Service.QuickDetect();
			EndInstall(item);
			if(item != null && item.ServiceItem != null && item.Record != null)
			{
				if(item.ServiceItem.Service.Installed)
					ApplicationState.Instance.UpdateMetrics(item.Record, DownloadProgress.InstallCompleted);
				else
				{
					ApplicationState.Instance.UpdateMetrics(item.Record, DownloadProgress.InstallErrored);
					if(item.Record.IsSilentInstall)
						UIEvents.OnInstallFailed(item.ServiceItem.Service.CommonName);
				}
			}
		}
	}
}
