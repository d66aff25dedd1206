/*
 * Shows the program's own options as check boxes and a skin text box on a property page. The
 * controls are filled once from Options.Instance when the page is built. OnApply writes them all
 * back only when the dialog applies the page.
 */
using System.Windows.Forms;

namespace Comrade
{
	/// <summary>
	/// The options dialog's page of the program's own options (Options): start with Windows, always on
	/// top, hide when minimized, and the skin.
	/// </summary>
	public class GeneralPage : PropertyPage
	{
		private readonly CheckBox autoStartCheckBox = new CheckBox();
		private readonly CheckBox alwaysOnTopCheckBox = new CheckBox();
		private readonly CheckBox hideWhenMinimizedCheckBox = new CheckBox();
		private readonly TextBox skinTextBox = new TextBox();

		public GeneralPage()
		{
			Text = "General";
			autoStartCheckBox.Name = "autoStartCheckBox";
			autoStartCheckBox.Text = "Start Comrade when Windows starts";
			// Values are read only here, so changes made to Options after the page is built are
			// not shown.
			autoStartCheckBox.Checked = Options.Instance.AutoStart;
			autoStartCheckBox.SetBounds(16, 16, 380, 20);
			alwaysOnTopCheckBox.Name = "alwaysOnTopCheckBox";
			alwaysOnTopCheckBox.Text = "Always on top";
			alwaysOnTopCheckBox.Checked = Options.Instance.AlwaysOnTop;
			alwaysOnTopCheckBox.SetBounds(16, 44, 380, 20);
			hideWhenMinimizedCheckBox.Name = "hideWhenMinimizedCheckBox";
			hideWhenMinimizedCheckBox.Text = "Hide Comrade when minimized";
			hideWhenMinimizedCheckBox.Checked = Options.Instance.HideWhenMinimized;
			hideWhenMinimizedCheckBox.SetBounds(16, 72, 380, 20);
			Label skinLabel = new Label();
			skinLabel.Text = "Skin:";
			skinLabel.SetBounds(13, 105, 80, 20);
			skinTextBox.Name = "skinTextBox";
			skinTextBox.Text = Options.Instance.Skin;
			skinTextBox.SetBounds(100, 102, 222, 20);
			Controls.AddRange(new Control[] { autoStartCheckBox, alwaysOnTopCheckBox, hideWhenMinimizedCheckBox, skinLabel, skinTextBox });
		}

		/// <summary>
		/// Options saves itself at each change.
		/// </summary>
		public override bool OnApply()
		{
			Options.Instance.AutoStart = autoStartCheckBox.Checked;
			Options.Instance.AlwaysOnTop = alwaysOnTopCheckBox.Checked;
			Options.Instance.HideWhenMinimized = hideWhenMinimizedCheckBox.Checked;
			// The skin name is trimmed, so a blank box stores an empty string.
			Options.Instance.Skin = skinTextBox.Text.Trim();
			// The base result is returned unchanged after every option has been set.
			return base.OnApply();
		}
	}
}
