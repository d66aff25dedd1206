using System.Drawing;
using System.Windows.Forms;

namespace Comrade
{
	/// <summary>
	/// Tells the user that Comrade cannot start because the .NET Framework it needs is missing.
	/// </summary>
	public class DotNetRequiredForm : Form
	{
		public DotNetRequiredForm()
		{
			Text = "Comrade";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			MaximizeBox = MinimizeBox = false;
			ClientSize = new Size(360, 110);
			Label message = new Label();
			message.Text = "Comrade needs a newer version of the Microsoft .NET Framework. Please install it from Windows Update and start Comrade again.";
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
