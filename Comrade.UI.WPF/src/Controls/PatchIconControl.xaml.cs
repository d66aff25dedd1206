/*
 * Turns a click on the patch icon into an action chosen from the state of the bound DigitalItem:
 * running the patch command, showing the downloads view for its file, or doing nothing.
 */
using System.Windows;
using System.Windows.Controls;
using Comrade.DigitalLibrary;

namespace Comrade.UI.WPF.Controls
{
	/// <summary>
	/// Interaction logic for PatchIconControl.xaml
	/// </summary>
	public partial class PatchIconControl
	{
		public PatchIconControl()
		{
			InitializeComponent();
		}

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var item = DataContext as DigitalItem;
            // A DataContext that is null or is not a DigitalItem makes the click do nothing.
            if (item == null)
                return;

            if (item.State == DigitalItem.StateEnum.Local || item.State == DigitalItem.StateEnum.CancelUpdate)
                return;

            if (item.State == DigitalItem.StateEnum.Update || item.State == DigitalItem.StateEnum.Install)
                DownloadCommands.Patch.Execute(item, null);
            else
                UIEvents.OnShowDownloads(item.Record.FileID);
        }
	}
}
