/*
 * Shows a modal auto-join dialog for one installed service. It starts a server query with that
 * service's last saved filter and fills a progress bar while the query runs. When the query
 * completes, it joins the first server that answered, or tells the user to change the filter. The
 * static LaunchAutoJoin is the only way to open it and allows one dialog at a time. Every close
 * path cancels the query, and handle destruction unhooks the events.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using BelbeTia.Core;
using BelbeTia.Services;
using BelbeTia.Servers;
using Comrade;
using Comrade.UI.WPF;

namespace Comrade.SmartMatch
{
	/// <summary>
	/// Modal dialog that queries servers with the last saved filter for one service and joins the
	/// first server that answers.
	/// </summary>
	public class AutoJoinForm : System.Windows.Forms.Form
	{
        private System.Windows.Forms.Button buttonCustomizeFilter;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.ProgressBar progressBar;
		private System.ComponentModel.Container components = null;
        private BelbeTia.Services.Service service = null;
        private QueryResult query = null;
        /// <summary>
        /// Holds the one open dialog, or null; LaunchAutoJoin opens nothing while this is set.
        /// </summary>
        private static AutoJoinForm autoJoinForm = null;

        public static void LaunchAutoJoin(Service svc)
        {
            if (svc == null)
                return;

            if (!svc.Installed)
                return;

            // Only one dialog at a time; the static field is cleared in OnHandleDestroyed.
            if (autoJoinForm != null)
                return;

            autoJoinForm = new AutoJoinForm(svc);
            // ShowDialog blocks here until the form closes, with ApplicationState.Instance as the
            // owner.
            autoJoinForm.ShowDialog(ApplicationState.Instance);
        }

        private System.Windows.Forms.PictureBox pictureBoxService;
        private System.Windows.Forms.Label labelServiceName;

        private AutoJoinForm(Service service)
        {
            // Must come before updateDisplay, which writes to the picture box and label created
            // here.
            InitializeComponent();

            this.service = service;

            wireEvents(true);

            updateDisplay();

            // The query is created in the constructor, so the handlers and OnHandleDestroyed can
            // dereference it without a null check.
            StartSearch();
        }

        protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

        /// <summary>
        /// The query is cancelled if unfinished and the service event unhooked so the service holds
        /// no reference to a closed form; clearing the static allows the next launch.
        /// </summary>
        protected override void OnHandleDestroyed(EventArgs e)
        {
            if (query.State != QueryState.Complete)
                query.Cancel();

            wireEvents(false);

            autoJoinForm = null;

            base.OnHandleDestroyed(e);
        }

        private void wireEvents(bool connect)
        {
            if (connect)
            {
                service.FileChanged += new ServiceFileChangedEventHandler(service_FileChanged);
            }
            else
            {
                service.FileChanged -= new ServiceFileChangedEventHandler(service_FileChanged);
            }
        }

        private void updateDisplay()
        {
            pictureBoxService.Image = ServiceImage.LoadImage(service, ServiceImage.ServiceImageView.Wide);
            labelServiceName.Text = service.FullName;
        }

        private void StartSearch()
        {
            // Unhooking the previous query stops its updates from reaching this form.
            if (query != null)
                query.Update -= query_Update;

            // The filter is the service's LastQueryString from the profile options, so the
            // auto-join uses the same criteria SmartMatch last saved.
            string filter = Comrade.App.ProfileOptions.ServiceOptions[service].LastQueryString;
            query = new QueryResult(ApplicationState.Instance.ServerManager, service, new ArrayList(), null, filter, null, false);
            query.Update += query_Update;
        }

		#region Designer stuff
		
		private void InitializeComponent()
		{
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(AutoJoinForm));
            this.buttonCustomizeFilter = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.pictureBoxService = new System.Windows.Forms.PictureBox();
            this.labelServiceName = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // buttonCustomizeFilter
            // 
            this.buttonCustomizeFilter.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.buttonCustomizeFilter.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonCustomizeFilter.Location = new System.Drawing.Point(8, 108);
            this.buttonCustomizeFilter.Name = "buttonCustomizeFilter";
            this.buttonCustomizeFilter.Size = new System.Drawing.Size(184, 24);
            this.buttonCustomizeFilter.TabIndex = 0;
            this.buttonCustomizeFilter.Text = "Customize Auto-Join Filter";
            this.buttonCustomizeFilter.Click += new System.EventHandler(this.buttonCustomizeFilter_Click);
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.Location = new System.Drawing.Point(24, 56);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(264, 23);
            this.label1.TabIndex = 1;
            this.label1.Text = "Comrade is filtering servers for you...";
            this.label1.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.buttonCancel.Location = new System.Drawing.Point(240, 108);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // progressBar
            // 
            this.progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar.Location = new System.Drawing.Point(24, 80);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(272, 16);
            this.progressBar.TabIndex = 3;
            // 
            // pictureBoxService
            // 
            this.pictureBoxService.Location = new System.Drawing.Point(8, 8);
            this.pictureBoxService.Name = "pictureBoxService";
            this.pictureBoxService.Size = new System.Drawing.Size(80, 40);
            this.pictureBoxService.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBoxService.TabIndex = 4;
            this.pictureBoxService.TabStop = false;
            // 
            // labelServiceName
            // 
            this.labelServiceName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
                                                | System.Windows.Forms.AnchorStyles.Right)));
            this.labelServiceName.Location = new System.Drawing.Point(96, 8);
            this.labelServiceName.Name = "labelServiceName";
            this.labelServiceName.Size = new System.Drawing.Size(224, 40);
            this.labelServiceName.TabIndex = 5;
            this.labelServiceName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // AutoJoinForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(225)))), ((int)(((byte)(224)))), ((int)(((byte)(225)))));
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(326, 144);
            this.Controls.Add(this.labelServiceName);
            this.Controls.Add(this.pictureBoxService);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.buttonCustomizeFilter);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AutoJoinForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Auto Join";
            this.ResumeLayout(false);

        }
		#endregion

        private void query_Update(object sender, QueryState oldState, int percentDone)
        {
            if (query.State == QueryState.Querying)
                progressBar.Value = percentDone;

            if (query.State == QueryState.Complete)
            {
                // For example, with three servers in the states other, Returned and Returned, the
                // loop stops at index 1 and joins that server.
                for (int i = 0; i < query.ServerCount; i++)
                {
                    ServerData server = query.GetServer(i, false);
                    // Servers are checked in query order and the first Returned one is joined;
                    // buttons are disabled so no cancel runs between join and close.
                    if (server.State == ServerDataState.Returned)
                    {
                        buttonCancel.Enabled = false;
                        buttonCustomizeFilter.Enabled = false;
                        ApplicationState.Instance.GoToLocation(server);
                        Close();
                        return;
                    }
                }

                // When none answered the dialog stays open so the filter can be changed.
                MessageBox.Show(this, "No Servers Found.  Please select 'Customize Auto-Join Filter' and change the filter.", "No Servers Found");
            }
        }

        private void buttonCustomizeFilter_Click(object sender, System.EventArgs e)
        {
            // The running query is stopped before SmartMatch opens, so no result can trigger a
            // join after the user has asked to edit the filter.
            query.Cancel();
            // The criteria flag is set before opening SmartMatch so it shows the filter.
            Comrade.App.ProfileOptions.SmartMatchShowCriteria = true;
            HomeWindow.ShowSmartMatch(service);
            Close();
        }

        private void buttonCancel_Click(object sender, System.EventArgs e)
        {
            query.Cancel();
            Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Every way of closing, including the Cancel button, Esc through CancelButton, the
            // title bar and a successful join, passes through here, so the query is cancelled even
            // when a button handler has already done so.
            query.Cancel();
            base.OnClosing (e);
        }

        private void service_FileChanged(object sender, ServiceFileChangedEventArgs e)
        {
            // Only a change to the service image file refreshes the display.
            if (e.FileName != ServiceImage.FileName)
                return;

            updateDisplay();
        }
	}
}
