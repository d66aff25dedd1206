/*
 * Lists, once when it opens, the players whose comrade list includes the signed-in player.
 */
using System.Drawing;
using System.Windows.Forms;

using BelbeTia.Presence;

namespace Comrade
{
	/// <summary>
	/// "Whose Comrade am I?": the players who have the signed-in player as a comrade.
	/// </summary>
	public class ReverseBuddiesForm : Form
	{
		public ReverseBuddiesForm(Connection connection)
		{
			Text = "Whose Comrade am I?";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = MinimizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(300, 280);
			ListBox list = new ListBox();
			list.Name = "profileList";
			list.SetBounds(12, 12, 276, 225);
			// Each entry is the unique nick, followed by " (full name)" only when the full name is
			// not empty.
			foreach (Profile profile in connection.ReverseBuddies())
				list.Items.Add(profile.UniqueNick + (profile.FullName.Length > 0 ? " (" + profile.FullName + ")" : ""));
			Button close = new Button();
			close.Text = "Close";
			close.DialogResult = DialogResult.OK;
			close.SetBounds(213, 247, 75, 23);
			Controls.AddRange(new Control[] { list, close });
			// The one button is both accept and cancel, so Enter and Esc both close the dialog.
			AcceptButton = CancelButton = close;
		}
	}
}
