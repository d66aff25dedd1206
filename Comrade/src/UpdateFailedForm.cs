/*
 * Tells the user an update failed to install; its single OK button closes it and also answers
 * Enter.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Comrade
{
	/// <summary>
	/// Tells the user that the last update could not be installed.
	/// </summary>
	public class UpdateFailedForm : Form
	{
		public UpdateFailedForm()
		{
			Text = "Comrade Update";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			// The dialog is centered on the screen, not on a parent form.
			StartPosition = FormStartPosition.CenterScreen;
			MaximizeBox = MinimizeBox = false;
			ClientSize = new Size(360, 110);
			Label message = new Label();
			message.Text = "The Comrade update could not be installed. Comrade will go on with the version you have and check for the update again later.";
			message.SetBounds(12, 12, 336, 54);
			Button ok = new Button();
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			ok.SetBounds(273, 76, 75, 23);
			Controls.Add(message);
			Controls.Add(ok);
			AcceptButton = ok;
		}
	}
}
