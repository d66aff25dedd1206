/*
 * Lets the user edit each supported game's auto-patch option and link a game account for the
 * selected game. Choosing a game in the combo box runs ShowGame, which fills the check box and the
 * link label. Each check box change is kept per game in autoPatch, so edits made to several games
 * survive switching between them. OK runs Save, which links first when an account name is typed.
 * Save writes the pending edits to ProfileOptions only when the link succeeds or no link is asked
 * for. Cancel drops the edits.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using BelbeTia.Services;

namespace Comrade
{
	/// <summary>
	/// A game's options (ProfileServiceOptions) and the link of the player's account with his account of
	/// the game's maker (AccountLinkManager). OK keeps the options of each game edited and links the
	/// account typed in; a link the service refuses keeps the dialog open and says why.
	/// </summary>
	public class GameOptionsForm : Form
	{
		private readonly ApplicationState state;
		private readonly ComboBox gameComboBox = new ComboBox();
		private readonly CheckBox autoPatchCheckBox = new CheckBox();
		private readonly Label linkLabel = new Label();
		private readonly TextBox gameIdTextBox = new TextBox();
		private readonly TextBox passwordTextBox = new TextBox();
		/// <summary>
		/// Pending per-game edits, applied only by Save. ShowGame can also add an entry when it
		/// sets Checked, but that entry holds the value already shown.
		/// </summary>
		private readonly Dictionary<Service, bool> autoPatch = new Dictionary<Service, bool>();

		/// <param name="service">The game shown first; null for the first game.</param>
		public GameOptionsForm(ApplicationState state, Service service)
		{
			this.state = state;
			Text = "Game Options";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = MinimizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(360, 220);
			gameComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			gameComboBox.DisplayMember = "FullName";
			gameComboBox.SetBounds(12, 12, 336, 21);
			foreach (Service game in state.ServiceManager.Services)
			{
				// Only supported games are listed, so Game is always one of them or null.
				if (ApplicationState.IsServiceSupported(game))
					gameComboBox.Items.Add(game);
			}
			gameComboBox.SelectedIndexChanged += delegate { ShowGame(); };
			autoPatchCheckBox.Name = "autoPatchCheckBox";
			autoPatchCheckBox.Text = "Download the game's patches as soon as they come out";
			autoPatchCheckBox.SetBounds(12, 45, 336, 20);
			autoPatchCheckBox.CheckedChanged += delegate { autoPatch[Game] = autoPatchCheckBox.Checked; };
			linkLabel.Name = "linkLabel";
			linkLabel.SetBounds(12, 80, 336, 20);
			Label gameIdLabel = new Label();
			gameIdLabel.Text = "Game account:";
			gameIdLabel.SetBounds(12, 113, 90, 20);
			gameIdTextBox.Name = "gameIdTextBox";
			gameIdTextBox.SetBounds(110, 110, 238, 20);
			Label passwordLabel = new Label();
			passwordLabel.Text = "Password:";
			passwordLabel.SetBounds(12, 143, 90, 20);
			passwordTextBox.Name = "passwordTextBox";
			passwordTextBox.UseSystemPasswordChar = true;
			passwordTextBox.SetBounds(110, 140, 238, 20);
			Button ok = new Button();
			ok.Text = "OK";
			ok.SetBounds(192, 186, 75, 23);
			// OK has no DialogResult of its own, so the dialog closes only when Save sets one; a
			// refused link leaves it open.
			ok.Click += delegate { Save(); };
			Button cancel = new Button();
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			cancel.SetBounds(273, 186, 75, 23);
			Controls.AddRange(new Control[] { gameComboBox, autoPatchCheckBox, linkLabel, gameIdLabel, gameIdTextBox, passwordLabel, passwordTextBox, ok, cancel });
			AcceptButton = ok;
			CancelButton = cancel;
			// A null service, or one not in the list, leaves the index at -1, so the first game is
			// picked. Setting the index fires SelectedIndexChanged, which runs ShowGame. With no
			// games listed nothing is selected.
			gameComboBox.SelectedItem = service;
			if (gameComboBox.SelectedIndex < 0 && gameComboBox.Items.Count > 0)
				gameComboBox.SelectedIndex = 0;
		}

		/// <summary>
		/// Null while nothing is selected, for example when no game is supported.
		/// </summary>
		private Service Game
		{
			get { return (Service)gameComboBox.SelectedItem; }
		}

		private void ShowGame()
		{
			bool edited;
			// A pending edit wins over the stored option, so going back to a game shows what the
			// user chose there.
			autoPatchCheckBox.Checked = autoPatch.TryGetValue(Game, out edited) ? edited : state.ProfileOptions.ServiceOptions[Game].AutoPatch;
			// A PartnerID of 0 disables the account boxes, which also makes Save skip the link.
			bool linkable = Game.PartnerID != 0;
			gameIdTextBox.Enabled = passwordTextBox.Enabled = linkable;
			linkLabel.Text = linkable ? "Account link: " + state.AccountLinkManager.GetLinkStatus(state.Connection.ConnectedProfile.ID, Game.PartnerID)
				: "This game has no account to link.";
		}

		private void Save()
		{
			// With no game selected, OK closes the dialog as Cancel would.
			if (Game == null)
			{
				DialogResult = DialogResult.Cancel;
				return;
			}
			// A blank account name skips linking. The password is sent untrimmed.
			if (gameIdTextBox.Enabled && gameIdTextBox.Text.Trim().Length > 0)
			{
				AccountLinkManager.LinkStatus status = state.AccountLinkManager.Link(state.Connection.ConnectedProfile.ID, Game.PartnerID, gameIdTextBox.Text.Trim(), passwordTextBox.Text);
				linkLabel.Text = "Account link: " + status;
				// Any status other than Linked returns with the status shown and nothing saved;
				// the user can correct the account and press OK again.
				if (status != AccountLinkManager.LinkStatus.Linked)
					return;
			}
			foreach (KeyValuePair<Service, bool> edit in autoPatch)
				state.ProfileOptions.ServiceOptions[edit.Key].AutoPatch = edit.Value;
			DialogResult = DialogResult.OK;
		}
	}
}
