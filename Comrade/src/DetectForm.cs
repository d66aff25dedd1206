using System.Drawing;
using System.Windows.Forms;

using BelbeTia.Services;

namespace Comrade
{
	/// <summary>
	/// Scans for installed games (ServiceManager.Refresh) and lists the ones found.
	/// </summary>
	public class DetectForm : Form
	{
		public DetectForm(ServiceManager serviceManager)
		{
			Text = "Installed Games";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = MinimizeBox = false;
			ShowInTaskbar = false;
			ClientSize = new Size(300, 280);
			ListBox list = new ListBox();
			list.SetBounds(12, 12, 276, 225);
			Detect(serviceManager, list);
			Button close = new Button();
			close.Text = "Close";
			close.DialogResult = DialogResult.OK;
			close.SetBounds(213, 247, 75, 23);
			Controls.AddRange(new Control[] { list, close });
			AcceptButton = CancelButton = close;
		}

		/// <summary>
		/// Scans anew and fills <paramref name="list"/> with the names of the installed games.
		/// </summary>
		public static void Detect(ServiceManager serviceManager, ListBox list)
		{
			list.Name = "gameList";
			serviceManager.Refresh();
			list.Items.Clear();
			foreach (Service service in serviceManager.Services)
			{
				if (ApplicationState.IsServiceSupported(service) && service.Installed)
					list.Items.Add(service.FullName);
			}
		}
	}
}
