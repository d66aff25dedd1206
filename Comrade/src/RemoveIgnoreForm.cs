/*
 * Confirms removing a comrade and, optionally, blocking him. The block argument only sets the
 * title and the initial state of the check box; the user can still change the check box. Yes runs
 * Remove, which deletes the buddy, then blocks him if the box is checked. Remove then takes his
 * buddy items out of every user-made group and closes the dialog with OK.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using BelbeTia.Presence;

namespace Comrade
{
	/// <summary>
	/// Asks before a comrade is removed, from the player's groups too; with "Block" checked he is
	/// blocked too.
	/// </summary>
	public class RemoveIgnoreForm : Form
	{
		private readonly Connection connection;
		private readonly int id;
		private readonly CheckBox blockCheckBox = new CheckBox();

		public RemoveIgnoreForm(Connection connection, int id, bool block)
		{
			this.connection = connection;
			this.id = id;
			Text = block ? "Block Player" : "Remove Comrade";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = MinimizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(360, 110);
			Label question = new Label();
			// The question is the same in both modes; only the title and the check box differ.
			question.Text = "Remove " + connection.GetProfile(id).UniqueNick + " from your comrades?";
			question.SetBounds(12, 12, 336, 20);
			blockCheckBox.Name = "blockCheckBox";
			blockCheckBox.Text = "Also block this player's messages and requests";
			blockCheckBox.Checked = block;
			blockCheckBox.SetBounds(12, 42, 336, 20);
			Button yes = new Button();
			yes.Text = "Yes";
			yes.SetBounds(192, 76, 75, 23);
			// Yes has no DialogResult, so Remove decides when the dialog closes.
			yes.Click += delegate { Remove(); };
			Button no = new Button();
			no.Text = "No";
			no.DialogResult = DialogResult.Cancel;
			no.SetBounds(273, 76, 75, 23);
			Controls.AddRange(new Control[] { question, blockCheckBox, yes, no });
			AcceptButton = yes;
			CancelButton = no;
		}

		private void Remove()
		{
			connection.DeleteBuddy(id);
			if (blockCheckBox.Checked)
				connection.IgnoreProfile(id);
			// Only UserBuddyGroup groups are searched, for BuddyItem entries with this ID.
			foreach (UserBuddyGroup group in ApplicationState.Instance.GroupManager.Items.OfType<UserBuddyGroup>())
				group.Items.Remove(group.Find(id, typeof(BuddyItem)));
			DialogResult = DialogResult.OK;
		}
	}
}
