/*
 * Builds a small fixed-size dialog entirely in code, showing the program's name and the version of
 * the assembly that holds ApplicationState, closed by its single button.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Comrade
{
	/// <summary>
	/// The program's name and version.
	/// </summary>
	public class AboutForm : Form
	{
		public AboutForm()
		{
			Text = "About " + ApplicationState.AppName;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = MinimizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(280, 90);
			Label name = new Label();
			name.Name = "nameLabel";
			name.Text = ApplicationState.AppName + " version " + typeof(ApplicationState).Assembly.GetName().Version;
			name.SetBounds(12, 20, 256, 20);
			Button ok = new Button();
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			ok.SetBounds(193, 57, 75, 23);
			Controls.AddRange(new Control[] { name, ok });
			// Enter and Escape both press OK, and its DialogResult closes the modal dialog.
			AcceptButton = CancelButton = ok;
		}
	}
}
