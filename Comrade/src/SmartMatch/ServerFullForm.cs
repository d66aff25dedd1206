using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using BelbeTia.Servers;
using BelbeTia.Services;

namespace Comrade.SmartMatch
{
	/// <summary>
	/// Joins a server: it asks the server, joins it when a place is free, and else offers to redial
	/// it (Comrade then joins as soon as a place opens).
	/// </summary>
	public class ServerFullForm : Form
	{
		private readonly Service service;
		private readonly string joinIPAndPort;
		private readonly Label message = new Label();
		private readonly Button redial = new Button();
		private ServerData serverData;

		public ServerFullForm(Service service, string joinIPAndPort)
		{
			this.service = service;
			this.joinIPAndPort = joinIPAndPort;
			Text = "Join " + service.CommonName;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MaximizeBox = MinimizeBox = false;
			ClientSize = new Size(360, 110);
			message.Text = "Asking " + joinIPAndPort + " for a free place...";
			message.SetBounds(12, 12, 336, 54);
			redial.Name = "redial";
			redial.Text = "Redial";
			redial.Enabled = false;
			redial.DialogResult = DialogResult.Retry;
			redial.SetBounds(192, 76, 75, 23);
			redial.Click += redial_Click;
			Button cancel = new Button();
			cancel.Text = "Cancel";
			cancel.DialogResult = DialogResult.Cancel;
			cancel.SetBounds(273, 76, 75, 23);
			Controls.Add(message);
			Controls.Add(redial);
			Controls.Add(cancel);
			CancelButton = cancel;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// The server is asked once the handler is there (a query already under way is not sent again).
			serverData = ApplicationState.Instance.ServerManager.SingleServerQuery(service, joinIPAndPort, false);
			serverData.PropertyChanged += serverData_PropertyChanged;
			ApplicationState.Instance.ServerManager.SingleServerQuery(serverData, true);
		}

		protected override void OnClosed(EventArgs e)
		{
			serverData.PropertyChanged -= serverData_PropertyChanged;
			base.OnClosed(e);
		}

		private void serverData_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName != "State")
				return;
			// The answer may come on another thread than the form's.
			if (InvokeRequired)
			{
				BeginInvoke(new PropertyChangedEventHandler(serverData_PropertyChanged), sender, e);
				return;
			}
			serverData.PropertyChanged -= serverData_PropertyChanged;

			if (serverData.State == ServerDataState.Complete && serverData.OpenSlots() > 0)
			{
				ApplicationState.Instance.GoToLocation(serverData);
				DialogResult = DialogResult.OK;
				return;
			}
			message.Text = String.Format(serverData.State == ServerDataState.Dead ? "{0} does not answer." : "{0} is full.", serverData.ServerName ?? joinIPAndPort) +
				" Redial it, and Comrade joins it as soon as a place opens.";
			redial.Enabled = true;
		}

		private void redial_Click(object sender, EventArgs e)
		{
			if (!ApplicationState.Instance.ServerManager.Redial.Contains(serverData))
				ApplicationState.Instance.ServerManager.Redial.Add(serverData);
		}
	}
}
