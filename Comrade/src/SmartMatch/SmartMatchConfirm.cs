/*
 * Shows a message-box-like dialog built from a MessageBoxButtons value. Each button returns its
 * DialogResult, which closes the form and comes back from ShowDialog.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Comrade.SmartMatch
{
	/// <summary>
	/// Asks a SmartMatch question with the buttons given; ShowDialog returns the one pressed.
	/// </summary>
	public class SmartMatchConfirm : Form
	{
		public SmartMatchConfirm(string text, string caption, MessageBoxButtons buttons)
		{
			Text = caption;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = MinimizeBox = false;
			ClientSize = new Size(360, 110);
			Label message = new Label();
			message.Text = text;
			message.SetBounds(12, 12, 336, 54);
			Controls.Add(message);

			DialogResult[] results;
			switch (buttons)
			{
				case MessageBoxButtons.OKCancel: results = new[] { DialogResult.OK, DialogResult.Cancel }; break;
				case MessageBoxButtons.AbortRetryIgnore: results = new[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore }; break;
				case MessageBoxButtons.YesNoCancel: results = new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel }; break;
				case MessageBoxButtons.YesNo: results = new[] { DialogResult.Yes, DialogResult.No }; break;
				case MessageBoxButtons.RetryCancel: results = new[] { DialogResult.Retry, DialogResult.Cancel }; break;
				// OK and any other value give a single OK button.
				default: results = new[] { DialogResult.OK }; break;
			}
			for (int i = 0; i < results.Length; i++)
			{
				Button button = new Button();
				// The button shows the result's name, for example "Yes".
				button.Text = results[i].ToString();
				button.DialogResult = results[i];
				// Buttons are right-aligned with an 81-pixel step (75 wide plus a 6 gap). With
				// three buttons, i = 0, 1, 2 give x = 111, 192, 273.
				button.SetBounds(273 - 81 * (results.Length - 1 - i), 76, 75, 23);
				Controls.Add(button);
				// The first button answers Enter.
				if (i == 0)
					AcceptButton = button;
			}
		}
	}
}
