using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Text.RegularExpressions;
using BelbeTia.Core;
using BelbeTia.Downloader;
using BelbeTia.Services;

using Comrade.Reactions;
using Comrade.RetailProducts;

namespace Comrade.DigitalLibrary
{
	/// <summary>
	/// One entry of the digital library: an installed game (ServiceItem), an owned product (Product) and a download
	/// (Record), each alone or together, with the pending patch of its game (PatchInfo).
	/// </summary>
	public class DigitalItem : INotifyPropertyChanged
	{
		/// <summary>
		/// The state of the item's patch. The patch icon, the patch converters and the patch command name the same
		/// states differently; those names are aliases.
		/// </summary>
		public enum StateEnum
		{
			/// <summary>No patch is pending.</summary>
			Local,
			/// <summary>A patch is listed that is not downloaded here: it is fetched from its web page.</summary>
			Update,
			/// <summary>The patch is downloading.</summary>
			CancelUpdate,
			/// <summary>The patch is downloaded and can be applied.</summary>
			Install,
			PatchAvailableButMissingComponent = Update,
			DisplayPatchReadyToInstall = Update,
			PatchReady = Install,
			PatchReadyAlreadyInserted = Install,
			DisplayPatchDownloaded = Install,
		}

		public enum InstallStateEnum
		{
			Idle,
			Installing,
			WaitingToInstall,
		}

		private Record _record;
		private ServiceItem _serviceItem;
		private Product _product;
		private PatchInfo _patchInfo;
		private StateEnum _state;
		private InstallStateEnum _installState;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// The download of the item: its game's installer, a file, or the patch of its game.
		/// </summary>
		public Record Record
		{
			get { return _record; }
			set
			{
				if (_record == value)
					return;
				if (_record != null)
					_record.PropertyChanged -= Record_PropertyChanged;
				_record = value;
				if (_record != null)
					_record.PropertyChanged += Record_PropertyChanged;
				Changed("Record");
			}
		}

		public ServiceItem ServiceItem
		{
			get { return _serviceItem; }
			set
			{
				_serviceItem = value;
				Changed("ServiceItem");
			}
		}

		/// <summary>
		/// The product of the store that the user owns, with its keys.
		/// </summary>
		public Product Product
		{
			get { return _product; }
			set
			{
				_product = value;
				Changed("Product");
			}
		}

		public PatchInfo PatchInfo
		{
			get { return _patchInfo; }
			set
			{
				_patchInfo = value;
				Changed("PatchInfo");
			}
		}

		public StateEnum State
		{
			get { return _state; }
		}

		public InstallStateEnum InstallState
		{
			get { return _installState; }
			set
			{
				_installState = value;
				Changed("InstallState");
			}
		}

		/// <summary>
		/// The game's name, else the product's, else the download's title.
		/// </summary>
		public string Name
		{
			get
			{
				if (_serviceItem != null)
					return _serviceItem.Service.CommonName;
				if (_product != null)
					return _product.Name;
				return _record == null ? string.Empty : _record.Title;
			}
		}

		/// <summary>
		/// The title of the patch's download.
		/// </summary>
		public string PatchTitle
		{
			get { return _record != null && _record.Title.Length > 0 ? _record.Title : Name; }
		}

		/// <summary>
		/// An installed game, or an owned one with no download yet (My Games); the download of a game that is not
		/// installed is a file (My Files) until the game is found installed.
		/// </summary>
		public bool IsGame
		{
			get { return (_serviceItem != null && _serviceItem.Service.Installed) || (_product != null && _record == null); }
		}

		/// <summary>
		/// Its download waits or runs.
		/// </summary>
		public bool IsActive
		{
			get
			{
				return _record != null && (_record.State == Record.DownloadState.dsPending ||
					_record.State == Record.DownloadState.dsActive || _record.State == Record.DownloadState.dsLoading);
			}
		}

		/// <summary>
		/// The game, or a patch of it, runs.
		/// </summary>
		public bool IsGameRunning
		{
			get { return _serviceItem != null && ApplicationState.Instance.ProcessMonitor.Find(_serviceItem.Service) != null; }
		}

		/// <summary>
		/// The last time on one of the game's recent SmartMatch servers; the games lists sort by it.
		/// </summary>
		public DateTime LastPlayed
		{
			get
			{
				DateTime last = DateTime.MinValue;
				if (_serviceItem != null)
				{
					foreach (SmartMatch.ServerRecord record in SmartMatch.ProfileServers.Get(_serviceItem.Service).Recents)
					{
						if (record.LastPlayed > last)
							last = record.LastPlayed;
					}
				}
				return last;
			}
		}

		/// <summary>
		/// The game's time on its recent SmartMatch servers; the games lists sort by it.
		/// </summary>
		public TimeSpan PlayDuration
		{
			get
			{
				TimeSpan total = TimeSpan.Zero;
				if (_serviceItem != null)
				{
					foreach (SmartMatch.ServerRecord record in SmartMatch.ProfileServers.Get(_serviceItem.Service).Recents)
						total += record.TotalPlayTime;
				}
				return total;
			}
		}

		/// <summary>
		/// Recomputes State from the patch and its download.
		/// </summary>
		public void UpdateState()
		{
			StateEnum state = StateEnum.Local;
			if (_patchInfo != null)
			{
				if (_record == null || _record.FileID != _patchInfo.FilePlanetID)
					state = StateEnum.Update;
				else
					state = _record.State == Record.DownloadState.dsFinished ? StateEnum.Install : StateEnum.CancelUpdate;
			}
			if (state == _state)
				return;
			_state = state;
			OnPropertyChanged("State");
		}

		#region Matches
		public bool Matches(int fileID)
		{
			return (_record != null && _record.FileID == fileID) || (_product != null && _product.FileID == fileID);
		}

		public bool Matches(Record record)
		{
			return record == _record || Matches(record.FileID);
		}

		/// <summary>
		/// The same product, its download, or a product of this item's game.
		/// </summary>
		public bool Matches(Product product)
		{
			return (_product != null && _product.ProductID == product.ProductID) || Matches(product.FileID) ||
				(_serviceItem != null && _serviceItem.Service.FileIDMatch(product.FileID.ToString()));
		}

		public bool Matches(ServiceItem serviceItem)
		{
			return _serviceItem != null && _serviceItem.Equals(serviceItem);
		}
		#endregion

		#region Install
		/// <summary>
		/// An owned game that is not installed can be downloaded, and a downloaded one installed.
		/// </summary>
		public bool CanInstall()
		{
			if ((_serviceItem == null && _product == null) || _installState != InstallStateEnum.Idle || (_serviceItem != null && _serviceItem.Service.Installed))
				return false;
			if (_record == null)
				return _product != null && _product.FileID > 0;
			return _record.State == Record.DownloadState.dsFinished || _record.State == Record.DownloadState.dsPendingEULA;
		}

		/// <summary>
		/// The next step of the install: the download of the game, the acceptance of its licence, then its installer.
		/// </summary>
		public void Install()
		{
			if (_record == null)
				ApplicationState.Instance.StartDownload(_product.FileID);
			else if (_record.State == Record.DownloadState.dsPendingEULA)
				UIEvents.OnShowUI(UIEvents.UIScreen.ShowGameEULA, this);
			else
				ApplicationState.Instance.DigitalLibraryManager.LaunchInstaller(this);
		}

		/// <summary>
		/// The folder the game installs to: its name in the game install folder of the options.
		/// </summary>
		private string InstallFolder
		{
			get
			{
				ProfileOptions options = App.ProfileOptions;
				return options == null || Util.IsEmpty(options.GameInstallFolder) ? string.Empty : Path.Combine(options.GameInstallFolder, Name);
			}
		}

		/// <summary>
		/// Makes the folder the installer is told to install to.
		/// </summary>
		public void PreInstallProcessing()
		{
			if (InstallFolder.Length > 0)
				Directory.CreateDirectory(InstallFolder);
		}

		/// <summary>
		/// The download's install command line, in which {InstallFolder} is the folder to install to and {title} the
		/// product's key of that title, without spaces and dashes.
		/// </summary>
		public string GetInstallCommandline()
		{
			IParameterProvider keys = new StrippedProductKeyProvider(_product);
			return Regex.Replace(_record.InstallCommandLine, @"\{([^}]+)\}", delegate(Match match)
			{
				string name = match.Groups[1].Value;
				if (name == "InstallFolder")
					return InstallFolder;
				return keys.GetValue(name) ?? match.Value;
			});
		}

		/// <summary>
		/// Applies the downloaded patch: runs it, followed as a process of the game.
		/// </summary>
		public void Patch()
		{
			ApplicationState.Instance.ProcessMonitor.Watch(_record.GetRunFilePath(), _serviceItem.Service, null);
		}
		#endregion

		private void Changed(string property)
		{
			OnPropertyChanged(property);
			UpdateState();
		}

		/// <summary>
		/// A patch whose download finishes in the session is ready at once, as DigitalLibraryManager.handleNewPatch
		/// finds it at the next start.
		/// </summary>
		private void Record_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName != "State")
				return;
			UpdateState();
			if (_state == StateEnum.Install && App.ProfileOptions != null && App.ProfileOptions.ServiceOptions[_patchInfo.Service].AutoPatch)
				App.Notices.Add(PatchReadyNotice.CreateNotice(this, new ActivatePatchNoticeDelegate(ApplicationState.PatchNoticeAction)));
		}

		protected void OnPropertyChanged(string property)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(property));
		}

		#region Sorters
		/// <summary>
		/// By name.
		/// </summary>
		public class NameSorter : IComparer
		{
			public int Compare(object x, object y)
			{
				return string.Compare(((DigitalItem)x).Name, ((DigitalItem)y).Name, StringComparison.CurrentCultureIgnoreCase);
			}
		}

		/// <summary>
		/// Active downloads first, then by name.
		/// </summary>
		public class ActiveDownloadSorter : NameSorter, IComparer
		{
			int IComparer.Compare(object x, object y)
			{
				int active = ((DigitalItem)y).IsActive.CompareTo(((DigitalItem)x).IsActive);
				return active != 0 ? active : Compare(x, y);
			}
		}

		/// <summary>
		/// Installed games first, then by name.
		/// </summary>
		public class InstalledSorter : NameSorter, IComparer
		{
			int IComparer.Compare(object x, object y)
			{
				int installed = IsInstalled((DigitalItem)y).CompareTo(IsInstalled((DigitalItem)x));
				return installed != 0 ? installed : Compare(x, y);
			}

			private static bool IsInstalled(DigitalItem item)
			{
				return item.ServiceItem != null && item.ServiceItem.Service.Installed;
			}
		}

		/// <summary>
		/// The newest download first (the date of its file), then by name.
		/// </summary>
		public class DateDownloadedSorter : NameSorter, IComparer
		{
			int IComparer.Compare(object x, object y)
			{
				int date = Downloaded((DigitalItem)y).CompareTo(Downloaded((DigitalItem)x));
				return date != 0 ? date : Compare(x, y);
			}

			private static DateTime Downloaded(DigitalItem item)
			{
				return item.Record == null ? DateTime.MinValue : File.GetLastWriteTime(item.Record.GetRunFilePath());
			}
		}

		/// <summary>
		/// The game played last first (the last time on one of its recent SmartMatch servers), then by name.
		/// </summary>
		public class LastPlayedSorter : NameSorter, IComparer
		{
			int IComparer.Compare(object x, object y)
			{
				int played = ((DigitalItem)y).LastPlayed.CompareTo(((DigitalItem)x).LastPlayed);
				return played != 0 ? played : Compare(x, y);
			}
		}

		/// <summary>
		/// The game played longest first (its time on its recent SmartMatch servers), then by name.
		/// </summary>
		public class PlayDurationSorter : NameSorter, IComparer
		{
			int IComparer.Compare(object x, object y)
			{
				int played = ((DigitalItem)y).PlayDuration.CompareTo(((DigitalItem)x).PlayDuration);
				return played != 0 ? played : Compare(x, y);
			}
		}
		#endregion
	}
}
