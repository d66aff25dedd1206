using System.Drawing;
using System.Windows.Forms;

namespace Comrade
{
	/// <summary>
	/// The options dialog: the General page and, while a player is signed in, his download page. OK
	/// applies every page (PropertyPage.OnApply); Cancel changes nothing.
	/// </summary>
	public class OptionsForm : Form
	{
		private readonly TabControl tabs = new TabControl();

		public OptionsForm(OptionsPage page)
		{
			Text = "Comrade Options";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = MinimizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(440, 410);
			tabs.SetBounds(8, 8, 424, 362);
			AddPage(new GeneralPage());
			if (ApplicationState.Instance.ProfileOptions != null)
				AddPage(new DownloadPage { Text = "Downloads" });
			if ((int)page < tabs.TabCount)
				tabs.SelectedIndex = (int)page;
			Button ok = new Button();
			ok.Text = "OK";
			ok.SetBounds(276, 378, 75, 23);
			ok.Click += delegate { Apply(); };
			Button cancel = new Button();
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			cancel.SetBounds(357, 378, 75, 23);
			Controls.AddRange(new Control[] { tabs, ok, cancel });
			AcceptButton = ok;
			CancelButton = cancel;
		}

		/// <summary>
		/// Applies the pages, and closes unless one refused.
		/// </summary>
		private void Apply()
		{
			foreach (TabPage tab in tabs.TabPages)
			{
				if (!((PropertyPage)tab.Controls[0]).OnApply())
					return;
			}
			DialogResult = DialogResult.OK;
		}

		private void AddPage(PropertyPage page)
		{
			TabPage tab = new TabPage(page.Text);
			page.Dock = DockStyle.Fill;
			tab.Controls.Add(page);
			tabs.TabPages.Add(tab);
		}
	}
}
