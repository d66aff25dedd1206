using System.Drawing;
using System.Windows.Forms;

namespace Comrade.SmartMatch
{
	/// <summary>
	/// Tells that a place opened on a redialed server and the game is joining it; Cancel stops the
	/// join.
	/// </summary>
	public class RedialNotifyForm : Form
	{
		public RedialNotifyForm(string serviceName, string serverName)
		{
			Text = "Redial";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			MaximizeBox = MinimizeBox = false;
			TopMost = true;
			ClientSize = new Size(360, 110);
			Label message = new Label();
			message.Text = string.Format("A place is open on {0}. Comrade starts {1} to join it.", serverName, serviceName);
			message.SetBounds(12, 12, 336, 54);
			Button ok = new Button();
			ok.Text = "OK";
			ok.DialogResult = DialogResult.OK;
			ok.SetBounds(192, 76, 75, 23);
			Button cancel = new Button();
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			cancel.SetBounds(273, 76, 75, 23);
			Controls.Add(message);
			Controls.Add(ok);
			Controls.Add(cancel);
			AcceptButton = ok;
			CancelButton = cancel;
		}
	}
}
