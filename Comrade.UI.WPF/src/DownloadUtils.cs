/*
 * Helpers for download UI handlers. GetRecord and GetService take the download Record, or its
 * Service, out of a click sender, which may be a DigitalItem, a Record or an element whose
 * DataContext is a DigitalItem. PreDownloadCheck settles a folder for a record: it creates the
 * directory, checks free space, and loops through the two dialog helpers until a usable folder is
 * found or the user cancels. It then writes the folder and the connected profile's ID onto the
 * record.
 */
using BelbeTia.Downloader;
using BelbeTia.Services;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Comrade.DigitalLibrary;
using System.IO;

namespace Comrade.UI.WPF
{
    public class DownloadUtils
    {
        /// <summary>
        /// Gets the download record from the ListBoxItem sender
        /// </summary>
        public static Record GetRecord(object sender)
        {
            // Any other sender, including an element whose DataContext is not a DigitalItem,
            // returns null.
            Record record = null;
            // sender is either a download item
            if (sender is DigitalItem)
            {
                record = ((DigitalItem)sender).Record;
            }
            // or a record
            else if (sender is Record)
                record = (Record)sender;
            // or a element holding a dataContext of either
            else if (sender is FrameworkElement)
            {
                FrameworkElement senderAsFramework = sender as FrameworkElement;
                if (senderAsFramework == null)
                    return null;

                if (senderAsFramework.DataContext is DigitalItem)
                    record = ((DigitalItem)senderAsFramework.DataContext).Record;
            }

            return record;
        }

        public static Service GetService(object sender)
        {
            // sender is a Download
            if (sender is DigitalItem)
            {
                DigitalItem item = (DigitalItem)sender;
                // A DigitalItem without a ServiceItem yields null rather than throwing.
                return item.ServiceItem != null ? item.ServiceItem.Service : null;
            }
            // or a element holding a dataContext of either
            else if (sender is FrameworkElement)
            {
                FrameworkElement senderAsFramework = sender as FrameworkElement;
                if (senderAsFramework == null)
                    return null;

                if (senderAsFramework.DataContext is DigitalItem)
                {
                    DigitalItem item = (DigitalItem)senderAsFramework.DataContext;
                    return item.ServiceItem != null ? item.ServiceItem.Service : null;

                }
            }

            // Senders of any other type, including a plain Record, yield null.
            return null;
        }

        /// <summary>
        /// Checks if the record defines a directory, and validates it.  Prompts the user with dialogs if necessary.
        /// </summary>
        public static bool PreDownloadCheck(BelbeTia.Downloader.Record record)
        {
            // Without profile options there is no default folder, so the check fails at once and
            // the record is left unchanged.
            if (ApplicationState.Instance.ProfileOptions == null)
                return false;

            // verify that the directory is correct or ask to change
            bool check_folder = false;
            // The record's own directory comes first; a null or empty one falls back to the
            // profile's default folder.
            string dir = string.IsNullOrEmpty(record.Directory) ? ApplicationState.Instance.ProfileOptions.DownloadFolder : record.Directory;
            do
            {
                // From the second pass on, the user is asked first, and a cancelled prompt returns
                // false. After the prompt the profile's DownloadFolder is used, whether the user
                // changed it or chose Continue; this replaces any record-specific directory.
                if (check_folder)
                {
                    if (!DownloadUtils.PromptToSelectNewFolder())
                        return false;

                    dir = ApplicationState.Instance.ProfileOptions.DownloadFolder;
                }

                // make sure the directory can be created at that location
                try
                {
                    // CreateDirectory does nothing for an existing folder. An invalid or
                    // inaccessible path throws into the catch below, as does any exception from
                    // the space check, and check_folder then stays true so the loop runs again.
                    System.IO.Directory.CreateDirectory(dir);
                    ulong freeBytesAvailable;
                    check_folder = !Queue.IsDiskSpaceAvailable(record, dir, out freeBytesAvailable);

                    // if there is an insufficient disk space error, reselect folder
                    if (check_folder)
                        DownloadUtils.PromptDiskSpaceAvailable(record.Title, record.BytesTotal, freeBytesAvailable, dir);
                }
                catch
                {
                    System.Windows.MessageBox.Show("Please choose another download folder location.", "Cannot Create Directory", System.Windows.MessageBoxButton.OK);
                    check_folder = true;
                }
            }
            while (check_folder);

            // Reached only after a folder has passed both checks.
            record.Directory = dir;
            record.BelbeTiaID = ApplicationState.Instance.Connection.ConnectedProfile.ID;

            return true;
        }

        public static void PromptDiskSpaceAvailable(string title, ulong bytesRequired, ulong bytesFree, string directory)
        {
            TaskDialog taskDialog = new TaskDialog();
            // The system warning icon is converted to a 32 by 32 pixel WPF image for the dialog.
            System.Windows.Media.ImageSource image = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                                                    System.Drawing.SystemIcons.Warning.Handle,
                                                    new System.Windows.Int32Rect(0, 0, 32, 32),
                                                    System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            taskDialog.MainImage = image;
            taskDialog.Title = "Insufficient Disk Space";
            taskDialog.Summary = "Please free additional disk space or choose another drive.";

            string required = bytesRequired.ToString();
            // The free count is left-padded with zeros to the width of the required count: 1048576
            // required and 5000 free show as 1048576 and 0005000. A free value that is wider is
            // left unchanged.
            string free = bytesFree.ToString();

            // add padding to make numbers line up visually
            free = free.PadLeft(required.Length, '0');

            taskDialog.Description = string.Format("Download: {0}\nBytes required:\t {1}\nBytes available:\t {2}\nPath: {3}", title, required, free, directory);

            BelbeTia.Controls.WPF.TaskDialogButton okButton;

            okButton = new BelbeTia.Controls.WPF.TaskDialogButton("OK");
            okButton.IsDefault = true;

            taskDialog.Options.Add(okButton);

            // There is only an OK button, so the result is ignored; the caller's loop then goes on
            // to PromptToSelectNewFolder.
            taskDialog.ShowDialog();
        }

        /// <summary>
        /// Returns true when the user picks Continue or Change Folder, false for Cancel or any
        /// other close, and also false when there are no profile options.
        /// </summary>
        private static bool PromptToSelectNewFolder()
        {
            if (ApplicationState.Instance.ProfileOptions == null)
                return false;

            TaskDialog dialog = new TaskDialog();
            System.Windows.Media.ImageSource image = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                                                    System.Drawing.SystemIcons.Question.Handle,
                                                    new System.Windows.Int32Rect(0, 0, 32, 32),
                                                    System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            dialog.MainImage = image;
            dialog.Title = "Default Download folder";
            dialog.Summary = "Downloads will be saved to:\n\n" + ApplicationState.Instance.ProfileOptions.DownloadFolder;
            dialog.Description = "You may change this setting later via the Downloads tab in the Options dialog.";

            BelbeTia.Controls.WPF.TaskDialogButton selectFolderButton, okButton, cancelButton;

            selectFolderButton = new BelbeTia.Controls.WPF.TaskDialogButton("Change Folder");

            okButton = new BelbeTia.Controls.WPF.TaskDialogButton("Continue");
            okButton.IsDefault = true;

            cancelButton = new BelbeTia.Controls.WPF.TaskDialogButton("Cancel");

            dialog.Options.Add(selectFolderButton);
            dialog.Options.Add(okButton);
            dialog.Options.Add(cancelButton);
            // The folder change is applied only when ShowDialog returns true. The return value
            // below looks at SelectedOption alone.
            if (dialog.ShowDialog() == true)
            {
                if (dialog.SelectedOption == selectFolderButton)
                {
                    // The chosen folder becomes both the profile default and
                    // Record.DefaultDirectory. PreDownloadCheck reads it through
                    // ProfileOptions.DownloadFolder on its next pass.
                    ApplicationState.Instance.ProfileOptions.DownloadFolder = DownloadPage.ChooseFolder(ApplicationState.Instance.ProfileOptions.DownloadFolder);
                    BelbeTia.Downloader.Record.DefaultDirectory = ApplicationState.Instance.ProfileOptions.DownloadFolder;
                }
            }

            return (dialog.SelectedOption == okButton || dialog.SelectedOption == selectFolderButton);
        }

    }
}
