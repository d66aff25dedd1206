/*
 * Shows the download-folder page above a list of the games found installed, with Finish and Cancel
 * buttons. Finish closes the wizard with OK only when the page accepts its folders.
 */
using System.Drawing;
using System.Windows.Forms;

using BelbeTia.Services;

namespace Comrade
{
	/// <summary>
	/// The initial set-up: the download folders (the options' DownloadPage) and the games found
	/// installed. Finish applies the folders.
	/// </summary>
	public class FirstRunWizard : Form
	{
		private readonly DownloadPage downloadPage = new DownloadPage();

		public FirstRunWizard(ServiceManager serviceManager)
		{
			Text = "Comrade Set-up";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = MinimizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(416, 330);
			downloadPage.SetBounds(0, 0, 416, 140);
			Label gamesLabel = new Label();
			gamesLabel.Text = "Games found on this computer:";
			gamesLabel.SetBounds(13, 140, 300, 20);
			ListBox games = new ListBox();
			games.SetBounds(16, 162, 385, 125);
			// The games are scanned and listed once, when the wizard is built.
			DetectForm.Detect(serviceManager, games);
			Button finish = new Button();
			finish.Text = "Finish";
			finish.SetBounds(245, 297, 75, 23);
			finish.Click += delegate
			{
				// When OnApply returns false, the wizard stays open.
				if (downloadPage.OnApply())
					DialogResult = DialogResult.OK;
			};
			Button cancel = new Button();
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			cancel.SetBounds(326, 297, 75, 23);
			Controls.AddRange(new Control[] { downloadPage, gamesLabel, games, finish, cancel });
			AcceptButton = finish;
			CancelButton = cancel;
		}
	}
}
