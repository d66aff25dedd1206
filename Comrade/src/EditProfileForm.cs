/*
 * Edits one Profile in a fixed dialog. The constructor lays out seven labelled rows through
 * AddField, fills them from the profile, and ticks each offered part of the public mask that the
 * profile already sets. OK runs Save, which turns down an empty nick. Otherwise Save copies the
 * trimmed fields and the birth date back into the profile, sends them with SaveToServer, and then
 * sends the mask through the profile's connection only when it has changed. Cancel closes the
 * dialog without writing to the profile.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using BelbeTia.GOA;
using BelbeTia.Presence;

namespace Comrade
{
	/// <summary>
	/// Edits the signed-in player's profile: nick, names, birth date, country, zip code, and what other
	/// players may see (GPPublicMask). OK sends it to the presence server; an empty nick is refused.
	/// </summary>
	public class EditProfileForm : Form
	{
		private readonly Profile profile;
		private readonly TextBox nickTextBox = new TextBox();
		private readonly TextBox firstNameTextBox = new TextBox();
		private readonly TextBox lastNameTextBox = new TextBox();
		private readonly DateTimePicker birthPicker = new DateTimePicker();
		private readonly TextBox countryTextBox = new TextBox();
		private readonly TextBox zipTextBox = new TextBox();
		private readonly CheckedListBox maskList = new CheckedListBox();
		private readonly Label errorLabel = new Label();

		public EditProfileForm(Profile profile)
		{
			this.profile = profile;
			Text = "Edit Profile - " + profile.UniqueNick;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = MinimizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(360, 330);
			AddField("nickTextBox", "Nick:", nickTextBox, profile.NickName, 0);
			AddField("firstNameTextBox", "First name:", firstNameTextBox, profile.FirstName, 1);
			AddField("lastNameTextBox", "Last name:", lastNameTextBox, profile.LastName, 2);
			AddField("birthPicker", "Birth date:", birthPicker, null, 3);
			birthPicker.ShowCheckBox = true;
			birthPicker.Format = DateTimePickerFormat.Short;
			// A BirthYear of 0 means no birth date is stored, and the picker's check box stands
			// for that. Value is set only from a stored date, since a DateTime cannot be built
			// with year 0.
			birthPicker.Checked = profile.BirthYear != 0;
			if (profile.BirthYear != 0)
				birthPicker.Value = new DateTime(profile.BirthYear, profile.BirthMonth, profile.BirthDay);
			AddField("countryTextBox", "Country:", countryTextBox, profile.CountryCode, 4);
			AddField("zipTextBox", "Zip code:", zipTextBox, profile.ZipCode, 5);
			AddField("maskList", "Others see:", maskList, null, 6);
			maskList.Height = 80;
			foreach (GPPublicMask part in new[] { GPPublicMask.email, GPPublicMask.countryCode, GPPublicMask.zipCode, GPPublicMask.dateOfBirth, GPPublicMask.buddyList })
				maskList.Items.Add(part, (profile.PublicMask & part) != 0);
			errorLabel.ForeColor = Color.Red;
			errorLabel.SetBounds(12, 270, 336, 20);
			Button ok = new Button();
			ok.Text = "OK";
			ok.SetBounds(192, 296, 75, 23);
			// OK has no DialogResult, so the form stays open until Save sets one. An empty nick
			// leaves it open with the error shown.
			ok.Click += delegate { Save(); };
			Button cancel = new Button();
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			cancel.SetBounds(273, 296, 75, 23);
			Controls.AddRange(new Control[] { errorLabel, ok, cancel });
			AcceptButton = ok;
			CancelButton = cancel;
		}

		/// <summary>
		/// Row n places the label at y 15+30n and the control 3 pixels higher, at 12+30n; row 2,
		/// for example, gives 75 and 72. A null value leaves the control's text unchanged, which
		/// the picker and the mask list rely on.
		/// </summary>
		private void AddField(string name, string label, Control control, string value, int row)
		{
			Label text = new Label();
			text.Text = label;
			text.SetBounds(12, 15 + row * 30, 80, 20);
			control.Name = name;
			if (value != null)
				control.Text = value;
			control.SetBounds(100, 12 + row * 30, 248, 20);
			Controls.Add(text);
			Controls.Add(control);
		}

		/// <summary>
		/// Sends the profile, unless the nick is empty.
		/// </summary>
		private void Save()
		{
			if (nickTextBox.Text.Trim().Length == 0)
			{
				errorLabel.Text = "Please enter a nick.";
				return;
			}
			profile.NickName = nickTextBox.Text.Trim();
			profile.FirstName = firstNameTextBox.Text.Trim();
			profile.LastName = lastNameTextBox.Text.Trim();
			DateTime birth = birthPicker.Value;
			// An unchecked picker stores 0 for the year, month and day, whatever date it shows.
			profile.BirthYear = birthPicker.Checked ? birth.Year : 0;
			profile.BirthMonth = birthPicker.Checked ? birth.Month : 0;
			profile.BirthDay = birthPicker.Checked ? birth.Day : 0;
			profile.CountryCode = countryTextBox.Text.Trim();
			profile.ZipCode = zipTextBox.Text.Trim();
			profile.SaveToServer();
			// The mask starts from none, so the new mask holds only the checked parts among the
			// five offered.
			GPPublicMask mask = GPPublicMask.none;
			foreach (GPPublicMask part in maskList.CheckedItems)
				mask |= part;
			if (mask != profile.PublicMask)
				profile.Connection.SetInfoMask(mask);
			DialogResult = DialogResult.OK;
		}
	}
}
