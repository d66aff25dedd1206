/*
 * Provides the download-list and digital-library commands: each nested class derives from
 * ComradeRoutedCommand, pairs an OnCanExecute check on the command parameter with an OnExecute
 * action, and the outer class hands out one shared instance of each through static properties.
 * Depending on the command, the parameter is a Record, a DigitalItem, a list of DigitalItems, or a
 * WPF Control whose DataContext is a DigitalItem. Actions call Record and DigitalItem methods, the
 * Queue singleton and ApplicationState profile options, and use TaskDialog prompts for
 * confirmations and errors. Unzipping is the one asynchronous path: LaunchCommand stores a
 * FileOperationUnzip in Record.CurrentFileOperation, UnzipCancelCommand reads it to cancel, and
 * unzip_Completed clears it when the operation ends.
 */
using System;
using BelbeTia.Controls.WPF;
using Comrade.DigitalLibrary;
using BelbeTia.Downloader;
using System.IO;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Forms;

namespace Comrade.UI.WPF
{
	public class DownloadCommands 
	{
		/// <summary>
		/// Backing field stays null until CheckAvailable is first read; the getter then creates the
		/// command and returns that same object on every later read. Each command property below
		/// follows this pattern.
		/// </summary>
		private static CheckAvailableCommand _checkAvailable = null;
		public static CheckAvailableCommand CheckAvailable
		{
			get 
			{ 
				if(_checkAvailable == null)
					_checkAvailable = new CheckAvailableCommand();
				return _checkAvailable; 
			}
		}

		private static LaunchCommand _launch = null;
		public static LaunchCommand Launch
		{
			get 
			{ 
				if(_launch == null)
					_launch = new LaunchCommand();
				return _launch; 
			}
		}

		private static InstallGameCommand _installGame = null;
		public static InstallGameCommand InstallGame
		{
			get
			{
				if( _installGame == null )
					_installGame = new InstallGameCommand();
				return _installGame;
			}
		}

		private static OpenFolderCommand _openFolder = null;
		public static OpenFolderCommand OpenFolder
		{
			get 
			{ 
				if(_openFolder == null)
					_openFolder = new OpenFolderCommand();
				return _openFolder; 
			}
		}

		private static PauseToggleCommand _pauseToggle = null;
		public static PauseToggleCommand PauseToggle
		{
			get 
			{ 
				if(_pauseToggle == null)
					_pauseToggle = new PauseToggleCommand();
				return _pauseToggle; 
			}
		}

		private static PauseAllCommand _pauseAll = null;
		public static PauseAllCommand PauseAll
		{
			get 
			{ 
				if(_pauseAll == null)
					_pauseAll = new PauseAllCommand();
				return _pauseAll; 
			}
		}

		private static RemoveDownloadCommand _removeDownload = null;
		public static RemoveDownloadCommand RemoveDownload
		{
			get 
			{ 
				if(_removeDownload == null)
					_removeDownload = new RemoveDownloadCommand();
				return _removeDownload; 
			}
		}

		private static ResumeAllCommand _resumeAll = null;
		public static ResumeAllCommand ResumeAll
		{
			get 
			{ 
				if(_resumeAll == null)
					_resumeAll = new ResumeAllCommand();
				return _resumeAll; 
			}
		}

		private static RetryCommand _retry = null;
		public static RetryCommand Retry
		{
			get 
			{ 
				if(_retry == null)
					_retry = new RetryCommand();
				return _retry; 
			}
		}

		private static ShowKeysCommand _showKeys = null;
		public static ShowKeysCommand ShowKeys
		{
			get 
			{ 
				if(_showKeys == null)
					_showKeys = new ShowKeysCommand();
				return _showKeys; 
			}
		}

		private static PatchCommand _patch = null;
		public static PatchCommand Patch
		{
			get
			{
				if( _patch == null )
					_patch = new PatchCommand();
				return _patch;
			}
		}

		private static UnzipCancelCommand _unzipCancel = null;
		public static UnzipCancelCommand UnzipCancel
		{
			get 
			{ 
				if(_unzipCancel == null)
					_unzipCancel = new UnzipCancelCommand();
				return _unzipCancel; 
			}
		}

		#region CheckAvailableCommand
		public class CheckAvailableCommand : ComradeRoutedCommand 
		{
			public CheckAvailableCommand() 
			{
				this.Text = "_Check if file is available";
			}

			/// <summary>
			/// Enabled for any parameter, even null; OnExecute filters instead, doing nothing when
			/// DownloadUtils.GetRecord gives back null.
			/// </summary>
			protected override bool OnCanExecute(object parameter)
			{
				return true;
			}

			protected override void OnExecute(object parameter)
			{
				Record record = DownloadUtils.GetRecord(parameter);

				if(record == null)
					return;

				record.Preorder.CheckAvailabilityNow();
			}
		}
		#endregion

		#region LaunchCommand
		public class LaunchCommand : ComradeRoutedCommand 
		{
			/// <summary>
			/// Only a Record whose State is dsFinished enables launching; any other type, including
			/// null, disables it.
			/// </summary>
			protected override bool OnCanExecute(object parameter)
			{
				//return true if State in Completed
				if(parameter is Record)
				{
					Record download = (Record)parameter;
					return download.State == Record.DownloadState.dsFinished;
				}

				return false;
			}

			/// <summary>
			/// The three paths are tried in order: PSP files are transferred even if their name
			/// ends in .zip, then a .zip name (compared ignoring case, so "Game.ZIP" matches) goes
			/// to unzipping, and anything else is started through the shell.
			/// </summary>
			protected override void OnExecute(object parameter)
			{
				Record record = DownloadUtils.GetRecord(parameter);

				if(record == null)
					return;

				if(record.IsPSPFile)
				{
					ProcessPSPFiles(record);
				}
				else if(record.Filename.EndsWith(".zip", true, null))
				{
					ProcessUnzip(record);
				}
				else
				{
					ProcessLaunch(record);
				}
			}

			public static void ProcessPSPFiles(Record record)
			{
				record.TransferToPSP(); 
			}

			/// <summary>
			/// Loops until the user picks a folder whose drive has room for the uncompressed
			/// contents, or cancels the folder dialog, which returns with nothing started. Because
			/// unzipFolder is passed by ref, each retry reopens the browser at the last choice.
			/// Example: 2,000,000,000 bytes required against 1,500,000,000 free shows the
			/// disk-space prompt and asks again.
			/// </summary>
			public static void ProcessUnzip(Record record)
			{
				bool valid = true;
				string unzipFolder = record.Directory;
				// The zip path is the record's directory and file name joined with a backslash.
				string zipFile = record.Directory+'\\'+record.Filename;

				do
				{
					valid = SelectUnzipFolder(ref unzipFolder);

					if(!valid)
						return;

					ulong spaceRequired = FileOperationUnzip.GetUncompressedSize(zipFile);
					ulong spaceAvailable = GetSpaceAvailable(unzipFolder);

					if(spaceRequired > spaceAvailable)
					{
						valid = false;
						DownloadUtils.PromptDiskSpaceAvailable(record.Filename, spaceRequired, spaceAvailable,record.Directory);
					}

				} while(!valid);

				// When an operation on this record is still busy, returns after the folder choice
				// without starting a second one.
				if(record.CurrentFileOperation != null && record.CurrentFileOperation.IsBusy)
					return;

				// The operation is stored on the record before it starts so UnzipCancelCommand can
				// find it while it runs, and Completed is subscribed before StartAsync so the
				// completion handler is in place before any work begins.
				FileOperationUnzip op = new FileOperationUnzip(record);
				record.CurrentFileOperation = op; 
				op.Init(zipFile, unzipFolder);
				op.Completed += new FileOperation.AsyncCompleteEventHandler(unzip_Completed);
				op.StartAsync();
			}

			/// <summary>
			/// Opens the record's run file through the shell with the "open" verb, with the working
			/// directory set to the file's own folder. If Process.Start throws, the failure is
			/// logged and shown in an error dialog instead of propagating.
			/// </summary>
			public static void ProcessLaunch(Record record)
			{
				string file = record.GetRunFilePath();

				System.Diagnostics.Process runProcess = null;
				System.Diagnostics.ProcessStartInfo info = new System.Diagnostics.ProcessStartInfo();
				// Shell execution lets documents and installers open with their associated program
				// and is what makes the Verb setting apply.
				info.UseShellExecute = true;
				info.WorkingDirectory = Path.GetDirectoryName(file);
				info.FileName = Path.GetFileName(file); 
				info.Verb = "open";

				string debug = string.Format("Launching downloaded file: {0}", file);
				BelbeTia.Core.Diagnostics.Log.Info(debug);

				try
				{
					runProcess = System.Diagnostics.Process.Start(info);
				}
				catch(Exception e)
				{
					BelbeTia.Core.Diagnostics.Log.Warning("Unable to launch downloaded file: " + file, e);

					TaskDialog task = new TaskDialog();
					// Converts the system error icon handle into a 32 by 32 WPF ImageSource for
					// the TaskDialog; the other dialogs here use the same conversion with
					// different icons.
					ImageSource image = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
						System.Drawing.SystemIcons.Error.Handle,
						new System.Windows.Int32Rect(0, 0, 32, 32),
						System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
					task.MainImage = image;

					task.Title = "Cannot Lauch File";
					task.Summary = string.Format("The file: \n{0}\nis missing or corrupt.", file);

					TaskDialogButton ok = new TaskDialogButton("Ok");
					ok.IsDefault = true;
					task.Options.Add(ok);
					task.ShowDialog();
				}
			}

			/// <summary>
			/// Acts only on FileOperationUnzip senders. It unsubscribes first, then shows a warning
			/// dialog on error, opens Explorer at the output folder on success, and does neither
			/// when the operation was cancelled. In every case it then clears the record's
			/// CurrentFileOperation, which turns UnzipCancelCommand off again.
			/// </summary>
			private static void unzip_Completed(object sender, AsyncCompletedEventArgs e)
			{
				if(sender is FileOperationUnzip)
				{
					FileOperationUnzip op = (FileOperationUnzip)sender;
					// Removing a new delegate instance works because delegates compare equal by
					// target and method, and this handler is static.
					op.Completed -= new FileOperation.AsyncCompleteEventHandler(unzip_Completed);

					if(!e.Cancelled)
					{
						if(e.Error != null)
						{
							string message = "Please check zip file: " + op.ParentRecord.Filename + " and try launching again.";
							ShowUnzipDialog(message);
						}
						else
						{
							try
							{
								// Explorer is located under the WINDIR folder; any failure
								// starting it is ignored, since the unzip itself has already
								// finished.
								string windows = System.Environment.GetEnvironmentVariable("WINDIR");
								Process explorer = new Process();
								explorer.StartInfo.FileName = windows + "\\explorer.exe";
								explorer.StartInfo.Arguments = op.OutDirectory;
								explorer.Start();
							}
							catch
							{
							}
						}
					}

					// ParentRecord is read to clear its operation before the operation's own link
					// to the record is dropped; swapping these two lines would dereference null.
					op.ParentRecord.CurrentFileOperation = null;
					op.ParentRecord = null;
				}
			}

			private static void ShowUnzipDialog(string error)
			{
				TaskDialog task = new TaskDialog();
				ImageSource image = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
					System.Drawing.SystemIcons.Warning.Handle,
					new System.Windows.Int32Rect(0, 0, 32, 32),
					System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
				task.MainImage = image;

				task.Title = "Error Unzipping";
				task.Summary = "Problem unzipping file";
				task.Description = error;

				TaskDialogButton ok = new TaskDialogButton("Ok");
				ok.IsDefault = true;
				task.Options.Add(ok);
				task.ShowDialog();
			}

			/// <summary>
			/// Returns true only when the folder dialog closes with OK; only then is path
			/// overwritten, so a cancel leaves the caller's value as it was.
			/// </summary>
			private static bool SelectUnzipFolder(ref string path)
			{
				FolderBrowserDialog folder = new FolderBrowserDialog();
				folder.Description = "Choose a folder to unzip the files in.";
				folder.ShowNewFolderButton = true;
				folder.SelectedPath = path;

				if(folder.ShowDialog() == System.Windows.Forms.DialogResult.OK)
				{
					path = folder.SelectedPath;
					return true;
				}

				return false;
			}

			/// <summary>
			/// Returns the free bytes on the folder's drive, or 0 if constructing DriveInfo or
			/// reading free space throws. A 0 result makes any non-zero required size too large, so
			/// ProcessUnzip prompts and asks for another folder.
			/// </summary>
			private static ulong GetSpaceAvailable(string folder)
			{
				ulong bytesFree = 0;
				try
				{
					DriveInfo di = new DriveInfo(folder);
					bytesFree = (ulong )di.AvailableFreeSpace;
				}
				catch{}
			
				return bytesFree;
			}
		}
		#endregion

		#region InstallGameCommand
		public class InstallGameCommand : ComradeRoutedCommand
		{
			public InstallGameCommand()
			{
				this.Text = "_Download and install this game.";
			}

			protected override bool OnCanExecute(object parameter)
			{
				if( !(parameter is Comrade.DigitalLibrary.DigitalItem) )
					return false;

				Comrade.DigitalLibrary.DigitalItem item = (Comrade.DigitalLibrary.DigitalItem)parameter;
				return item.CanInstall();
			}

			/// <summary>
			/// Rechecks OnCanExecute so a direct Execute call with an item that can no longer
			/// install does nothing.
			/// </summary>
			protected override void OnExecute(object parameter)
			{
				if( !OnCanExecute(parameter) )
					return;

				DigitalItem item = parameter as DigitalItem;
				if( item == null )
					return;

				item.Install();
			}
		}
		#endregion

		#region OpenFolderCommand
		public class OpenFolderCommand : ComradeRoutedCommand 
		{
			public OpenFolderCommand()
			{
				this.Text = "_Open the folder with this file";
			}

			/// <summary>
			/// Enabled for any Record with a non-empty Directory, whether or not the file itself
			/// still exists.
			/// </summary>
			protected override bool OnCanExecute(object parameter)
			{
				if(!(parameter is Record))
					return false;

				Record record = (Record)parameter; 

				if(!string.IsNullOrEmpty(record.Directory))
					return true;

				return false;
			}

			/// <summary>
			/// Picks Explorer's argument by what is on disk: an existing directory is opened, an
			/// existing file is shown selected in its folder through "/Select,", and otherwise the
			/// record's Directory is opened. Example: an existing "D:\Games\setup.exe" gives
			/// "/Select,D:\Games\setup.exe". Failures while starting Explorer are ignored.
			/// </summary>
			protected override void OnExecute(object parameter)
			{
				Record record = parameter as Record;
				if(record == null)
					return;

				string path = record.GetRunFilePath();

				try
				{
					string windows = Environment.GetEnvironmentVariable("WINDIR");
					Process explorer = new Process();
					explorer.StartInfo.FileName = windows + "\\explorer.exe";
					if(Directory.Exists(path))
					{
						explorer.StartInfo.Arguments = path;
					}
					else if(File.Exists(path))
						explorer.StartInfo.Arguments = "/Select," + path;
					else
						explorer.StartInfo.Arguments = record.Directory;

					explorer.Start();
				}
				catch{}
			}
		}
		#endregion

		#region PauseToggleCommand
		public class PauseToggleCommand : ComradeRoutedCommand 
		{
			protected override bool OnCanExecute(object parameter)
			{
				return parameter is Record && 
					   ((Record)parameter).IsRunning;
			}

			/// <summary>
			/// Flips the pause flag, so one command serves as both pause and resume; OnCanExecute
			/// limits it to records that are running.
			/// </summary>
			protected override void OnExecute(object parameter)
			{
				Record record = DownloadUtils.GetRecord(parameter);

				if(record == null)
					return;

				record.IsPaused = !record.IsPaused;
			}
		}
		#endregion

		#region PauseAllCommand
		public class PauseAllCommand : ComradeRoutedCommand
		{
			protected override bool OnCanExecute(object parameter)
			{
				return true;
			}

			/// <summary>
			/// The profile flag is set before the queue check, so it is recorded even when no queue
			/// has been created yet. Every record in the queue is then paused, whatever its state.
			/// </summary>
			protected override void OnExecute(object parameter)
			{
				ApplicationState.Instance.ProfileOptions.PauseAll = true;

				//get queue
				if(!Queue.IsCreated)
					return;

				Queue queue = Queue.Instance;

				//pause record's current operation
				foreach(Record record in queue.Records)
				{
					record.IsPaused = true;
				}
			}
		}
		#endregion

		#region RemoveDownloadCommand
		public class RemoveDownloadCommand : ComradeRoutedCommand 
		{
			public RemoveDownloadCommand()
			{
				this.Text = "_Remove Download";
			}

			/// <summary>
			/// A list enables the command when at least one element has a Record and is not
			/// Installing; an empty list disables it. Each element is cast straight to DigitalItem.
			/// A single DigitalItem uses the same rule.
			/// </summary>
			protected override bool OnCanExecute(object parameter)
			{
				if(parameter is System.Collections.IList)
				{
					System.Collections.IList list = (System.Collections.IList)parameter;

					foreach (object o in list)
					{
						DigitalItem item = (DigitalItem)o;

						if (item.Record != null && item.InstallState != DigitalItem.InstallStateEnum.Installing)
						{
							return true;
						}
					}

					return false;
				}
				else if(parameter is DigitalItem)
				{
					DigitalItem item = (DigitalItem)parameter;
					return (item != null && item.Record != null && item.InstallState != DigitalItem.InstallStateEnum.Installing);
				}

				return false;
			}

			/// <summary>
			/// Non-empty lists go straight to removeDownload, which itself skips elements that are
			/// not DigitalItems or have no Record. A single item tied to a ServiceItem or Product
			/// goes through cancelInstall; any other item is wrapped in a one-element ArrayList so
			/// it shares the list flow.
			/// </summary>
			protected override void OnExecute(object parameter)
			{
				System.Collections.IList list = parameter as System.Collections.IList;
				if(list != null)
				{
					if(list.Count > 0)
						removeDownload(list);
				}
				else
				{
					DigitalItem item = parameter as DigitalItem;
					if (item == null || item.Record == null || item.InstallState == DigitalItem.InstallStateEnum.Installing)
						return;

					if (item.ServiceItem != null || item.Product != null)
					{
						cancelInstall(item);
					}
					else
					{
						list = new System.Collections.ArrayList();
						list.Add(item);
						removeDownload(list);
					}
				}
			}

			/// <summary>
			/// Asks to abort when the record is running, or to delete the downloaded files
			/// otherwise; Cancel is the default button. On confirmation the record is removed with
			/// true for the same argument that removeDownload fills from its delete-files checkbox.
			/// </summary>
			private void cancelInstall(DigitalItem item)
			{
				TaskDialog task = new TaskDialog();

				ImageSource image = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
					System.Drawing.SystemIcons.Warning.Handle,
					new System.Windows.Int32Rect(0, 0, 32, 32),
					System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
				task.MainImage = image;

				TaskDialogButton delete;
				if(item.Record.IsRunning)
				{
					task.Title = "Abort Install";
					task.Summary = "Attempt to abort install?\n(Cannot abort once game installer begins)";
					delete = new TaskDialogButton("Abort");
				}
				else
				{
					task.Title = "Delete download";
					task.Summary = "Delete downloaded installation files from disk?";
					delete = new TaskDialogButton("Delete");
				}

				string itemName = (item.Record != null && !string.IsNullOrEmpty(item.Record.Title)) ? 
									item.Record.Title : 
									item.Name;

				// Names longer than 50 characters are cut to 48 and given "..", so a 60-character
				// title shows as 50 characters.
				if (!string.IsNullOrEmpty(itemName) && itemName.Length > 50)
				{
					itemName = itemName.Remove(48);
					itemName += "..";
				}
				task.Description = itemName; 

				TaskDialogButton cancel = new TaskDialogButton("Cancel");
				cancel.IsDefault = true;
				task.Options.Add(delete);
				task.Options.Add(cancel);

				bool? result = task.ShowDialog();
				if(result == true && task.SelectedOption == delete)
				{
					// Rechecked after the dialog closes, because the item may have become the
					// installing item while the user was deciding; then nothing is removed.
					if(App.State.DigitalLibraryManager.InstallingItem == item)
						return;
					Queue.Instance.Remove(item.Record, true);
				}
			}

			/// <summary>
			/// Lists every item's title, or its Name when there is no titled Record, and offers a
			/// pre-checked delete-files option once any listed download has finished. Unlike
			/// cancelInstall, Remove is the default button here.
			/// </summary>
			void removeDownload(System.Collections.IList list)
			{
				TaskDialog task = new TaskDialog();

				ImageSource image = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
					System.Drawing.SystemIcons.Warning.Handle,
					new System.Windows.Int32Rect(0, 0, 32, 32),
					System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
				task.MainImage = image;

				task.Title = "Confirm Remove";
				task.Summary = "Remove download(s) from list:";

				// sb collects one line per item; temp is cleared and reused for each name so
				// truncation works on that name alone.
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				System.Text.StringBuilder temp = new System.Text.StringBuilder();

				for (int i = 0; i < list.Count; i++)
				{
					temp.Remove(0, temp.Length);

					DigitalItem di = list[i] as DigitalItem;
					if (di == null)
					{
						continue;
					}

					temp.Append((di.Record != null && !string.IsNullOrEmpty(di.Record.Title)) ? di.Record.Title : di.Name);
					// Same 50-character limit as in cancelInstall: a 60-character name becomes 48
					// characters plus "..".
					if (temp.Length > 50)
					{
						//cut-off very long filenames
						temp.Length = 48;
						temp.Append("..");
					}
					sb.AppendLine(temp.ToString());

					// The option is set as soon as one finished download is seen; later unfinished
					// items never turn it off.
					if (di.Record != null && di.Record.State == Record.DownloadState.dsFinished)
					{
						task.Preference ="Also delete actual file(s) from the hard drive";
						task.IsPreferenceChecked = true;
					}
				}

				task.Description = sb.ToString();

				TaskDialogButton remove = new TaskDialogButton("Remove");
				TaskDialogButton cancel = new TaskDialogButton("Cancel");
				remove.IsDefault = true;
				task.Options.Add(remove);
				task.Options.Add(cancel);

				bool? result = task.ShowDialog();
				if(result != true || task.SelectedOption != remove)
					return;

				// Copies the items into an array first, so the removal loop walks a fixed snapshot
				// even if removing records changes the list that was passed in.
				object[] items = new object[list.Count];

				for (int i = 0; i < list.Count; i++)
				{
					items[i] = list[i];
				}

				Queue queue = Queue.Instance;

				for (int i = 0; i < items.Length; i++)
				{
					DigitalItem di = items[i] as DigitalItem;
					if (di == null || di.Record == null)
					{
						continue;
					}

					queue.Remove(di.Record, task.IsPreferenceChecked);
				}
			}
		}
		#endregion

		#region ResumeAllCommand
		public class ResumeAllCommand : ComradeRoutedCommand
		{
			protected override bool OnCanExecute(object parameter)
			{
				return true;
			}

			/// <summary>
			/// Clears the pause-all flag before the queue check, mirroring PauseAllCommand.
			/// </summary>
			protected override void OnExecute(object parameter)
			{
				ApplicationState.Instance.ProfileOptions.PauseAll = false;

				//get queue
				if(!Queue.IsCreated)
					return;

				Queue queue = Queue.Instance;

				//resume record's current operation
				foreach(Record record in queue.Records)
				{
					// Only pending records that pass DownloadUtils.PreDownloadCheck are unpaused;
					// running, finished and failed records are left as they are.
					if(  record.State == Record.DownloadState.dsPending && 
						  DownloadUtils.PreDownloadCheck(record))
					{
						record.IsPaused = false;
					}
				}
			}
		}
		#endregion

		#region RetryCommand
		public class RetryCommand : ComradeRoutedCommand 
		{
			public RetryCommand()
			{
				this.Text = "_Retry";
			}

			/// <summary>
			/// Enabled only for a Record whose State is dsError.
			/// </summary>
			protected override bool OnCanExecute(object parameter)
			{
				//return true if State in Error
				if(!(parameter is Record))
					return false;

				Record record = (Record)parameter;

				return (record != null && record.State == Record.DownloadState.dsError); 
			}

			protected override void OnExecute(object parameter)
			{
				Record record = parameter as Record;

				if (!DownloadUtils.PreDownloadCheck(record))
					return;

				// When Retry returns false, the record's DownloadUrl is opened through
				// ApplicationState.GotoURL instead.
				if (!record.Retry())
					ApplicationState.GotoURL(record.DownloadUrl);
			}
		}
		#endregion

		#region ShowKeysCommand
		public class ShowKeysCommand : ComradeRoutedCommand
		{
			/// <summary>
			/// The parameter must be a Control whose DataContext is a DigitalItem with a Product
			/// holding at least one product key.
			/// </summary>
			protected override bool OnCanExecute(object parameter)
			{
				System.Windows.Controls.Control control = parameter as System.Windows.Controls.Control;
				if( control == null )
				{
					return false;
				}

				Comrade.DigitalLibrary.DigitalItem item = control.DataContext as Comrade.DigitalLibrary.DigitalItem;
				if(item == null)
				{
					return false;
				}

				return item.Product != null && item.Product.ProductKeys != null && item.Product.ProductKeys.Count > 0;
			}

			protected override void OnExecute(object parameter)
			{
				if(!OnCanExecute(parameter))
					return;

				ShowKeys(parameter as System.Windows.Controls.Control);
			}

			/// <summary>
			/// Internal and static so other code in the assembly can open the keys dialog for a
			/// control without going through OnCanExecute.
			/// </summary>
			internal static void ShowKeys(System.Windows.Controls.Control sender)
			{
				KeysDialog.ShowDialog(sender);
			}
		}
		#endregion

		#region PatchCommand
		public class PatchCommand : ComradeRoutedCommand
		{
			/// <summary>
			/// Enabled only for an item with PatchInfo whose State is DisplayPatchReadyToInstall or
			/// DisplayPatchDownloaded.
			/// </summary>
			protected override bool OnCanExecute(object parameter)
			{
				DigitalItem item = parameter as DigitalItem;

				if( item == null || item.PatchInfo == null )
					return false;

				return item.State == DigitalItem.StateEnum.DisplayPatchReadyToInstall || item.State == DigitalItem.StateEnum.DisplayPatchDownloaded;
			}

			/// <summary>
			/// A downloaded patch is applied, while a patch that is ready to install is fetched by
			/// opening its download URL. Each branch first marks its matching notice, found by type
			/// and PatchInfo, as seen.
			/// </summary>
			protected override void OnExecute(object parameter)
			{
				if( !OnCanExecute(parameter) )
					return;

				DigitalItem item = (DigitalItem)parameter;

				if( item.State == DigitalItem.StateEnum.DisplayPatchDownloaded )
				{
					//user is applying the patch
					BelbeTia.Core.Reactions.INotice notice = App.State.Notices.Find(typeof(Comrade.Reactions.PatchReadyNotice), item.PatchInfo);
					if( notice != null )
						notice.Seen = true;

					// While the game runs nothing is patched; the user only gets a dialog and can
					// run the command again after exiting.
					if( item.IsGameRunning )
					{
						showCannotPatchWhileRunning(item);
					}
					else
					{
						// Path.Combine returns the second part unchanged when it is rooted, so a
						// full path from GetRunFilePath is used as is.
						string path = Path.Combine(item.Record.Directory, item.Record.GetRunFilePath());
						
						// When the patch file is gone, its notice is removed, the user is told,
						// and Record.Retry is called to download it again.
						if( !File.Exists(path) )
						{
							if( notice != null )
								App.State.Notices.Remove(notice);
							showPatchFileMissing(item);
							item.Record.Retry();
						}
						else
							item.Patch();
					}
				}
				else if( item.State == DigitalItem.StateEnum.DisplayPatchReadyToInstall && item.PatchInfo != null )
				{
					//user is downloading the patch
					BelbeTia.Core.Reactions.INotice notice = App.State.Notices.Find(typeof(Comrade.Reactions.PatchNotice), item.PatchInfo);
					if( notice != null )
						notice.Seen = true;

					// Downloading a patch means opening its URL through ApplicationState.GotoURL;
					// no Record is involved in this branch.
					ApplicationState.GotoURL(item.PatchInfo.DownloadURL);
				}
			}

			void showPatchFileMissing(DigitalItem item)
			{
				TaskDialog task = new TaskDialog();

				ImageSource image = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
					System.Drawing.SystemIcons.Exclamation.Handle,
					new System.Windows.Int32Rect(0, 0, 32, 32),
					System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
				task.MainImage = image;

				task.Title = "Patch File Not Found";
				task.Summary = "The patch file will need to be re-downloaded.";

				TaskDialogButton ok = new TaskDialogButton("OK");
				ok.IsDefault = true;
				task.Options.Add(ok);
				task.ShowDialog();
			}

			void showCannotPatchWhileRunning(DigitalItem item)
			{
				TaskDialog task = new TaskDialog();

				ImageSource image = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
					System.Drawing.SystemIcons.Exclamation.Handle,
					new System.Windows.Int32Rect(0, 0, 32, 32),
					System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
				task.MainImage = image;

				task.Title = "Unable to Patch";
				task.Summary = string.Format("{0} is currently running.  Apply the patch after exiting the game.", item.Name);
				task.Description = "The files cannot be updated while in use.";

				TaskDialogButton ok = new TaskDialogButton("OK");
				ok.IsDefault = true;
				task.Options.Add(ok);
				task.ShowDialog();
			}
		}
		#endregion

		#region UnzipCancelCommand
		public class UnzipCancelCommand : ComradeRoutedCommand 
		{
			public UnzipCancelCommand()
			{
				this.Text = "_Cancel Unzip";
			}

			/// <summary>
			/// Enabled only while the record's current file operation reports IsBusy, which holds
			/// during an unzip started by LaunchCommand.
			/// </summary>
			protected override bool OnCanExecute(object parameter)
			{
				if(!(parameter is Record))
					return false;

				Record record = (Record)parameter; 

				return record != null && record.CurrentFileOperation != null && record.CurrentFileOperation.IsBusy;
			}

			protected override void OnExecute(object parameter)
			{
				Record record = DownloadUtils.GetRecord(parameter);

				if(record == null || record.CurrentFileOperation == null)
					return;

				// IsBusy is checked again because the operation may have finished since the
				// command was enabled. After cancelling, unzip_Completed skips the dialog and
				// Explorer if the completion reports cancellation.
				if( record.CurrentFileOperation.IsBusy )
					record.CurrentFileOperation.CancelAsync();
			}
		}
		#endregion
	}
}
