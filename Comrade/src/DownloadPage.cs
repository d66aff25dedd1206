/*
 * Binds three profile options to a property page. The constructor copies the saved download
 * folder, install folder and log-off flag into the controls. The two text handlers and both browse
 * buttons call SetDirty by comparing the edited text with the saved value. OnApply writes the
 * three values back before calling the base apply. Both browse buttons share ChooseFolder, which
 * shows a folder dialog and falls back to the given path on cancel.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Comrade
{
	/// <summary>
	/// Settings page for the download folder, the game install folder and the log-off prompt. Edits
	/// reach ProfileOptions only in OnApply.
	/// </summary>
	public class DownloadPage : PropertyPage
	{
		System.Windows.Forms.Label label1;
		System.Windows.Forms.TextBox pathTextBox;
		System.Windows.Forms.Button browseButton;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.CheckBox checkBoxPromptBeforeLogOff;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox installDirectoryTextBox;
		private System.Windows.Forms.Button installBrowseButton;

		protected override void Dispose(bool disposing)
		{
			// Owned components are released only when disposing is true, while base.Dispose runs
			// in either case.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Layout is suspended while the controls are built and placed, then resumed once. The
		/// browse buttons' Click handlers are wired here; the TextChanged handlers are hooked
		/// later, in the constructor.
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.pathTextBox = new System.Windows.Forms.TextBox();
			this.browseButton = new System.Windows.Forms.Button();
			this.checkBoxPromptBeforeLogOff = new System.Windows.Forms.CheckBox();
			this.label2 = new System.Windows.Forms.Label();
			this.installDirectoryTextBox = new System.Windows.Forms.TextBox();
			this.installBrowseButton = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(13, 44);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(87, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Download folder:";
			// 
			// pathTextBox
			// 
			this.pathTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.pathTextBox.Location = new System.Drawing.Point(100, 41);
			this.pathTextBox.Name = "pathTextBox";
			this.pathTextBox.Size = new System.Drawing.Size(222, 20);
			this.pathTextBox.TabIndex = 1;
			// 
			// browseButton
			// 
			this.browseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.browseButton.Location = new System.Drawing.Point(326, 40);
			this.browseButton.Name = "browseButton";
			this.browseButton.Size = new System.Drawing.Size(75, 22);
			this.browseButton.TabIndex = 2;
			this.browseButton.Text = "Browse...";
			this.browseButton.UseVisualStyleBackColor = true;
			this.browseButton.Click += new System.EventHandler(this.browseButton_Click);
			// 
			// checkBoxPromptBeforeLogOff
			// 
			this.checkBoxPromptBeforeLogOff.AutoSize = true;
			this.checkBoxPromptBeforeLogOff.Location = new System.Drawing.Point(16, 114);
			this.checkBoxPromptBeforeLogOff.Name = "checkBoxPromptBeforeLogOff";
			this.checkBoxPromptBeforeLogOff.Size = new System.Drawing.Size(283, 17);
			this.checkBoxPromptBeforeLogOff.TabIndex = 3;
			this.checkBoxPromptBeforeLogOff.Text = "Prompt before logging out when downloads are active.";
			this.checkBoxPromptBeforeLogOff.UseVisualStyleBackColor = true;
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(13, 82);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(85, 13);
			this.label2.TabIndex = 0;
			this.label2.Text = "Install Games to:";
			// 
			// installDirectoryTextBox
			// 
			this.installDirectoryTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.installDirectoryTextBox.Location = new System.Drawing.Point(100, 79);
			this.installDirectoryTextBox.Name = "installDirectoryTextBox";
			this.installDirectoryTextBox.Size = new System.Drawing.Size(222, 20);
			this.installDirectoryTextBox.TabIndex = 1;
			// 
			// installBrowseButton
			// 
			this.installBrowseButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.installBrowseButton.Location = new System.Drawing.Point(326, 78);
			this.installBrowseButton.Name = "installBrowseButton";
			this.installBrowseButton.Size = new System.Drawing.Size(75, 22);
			this.installBrowseButton.TabIndex = 2;
			this.installBrowseButton.Text = "Browse...";
			this.installBrowseButton.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
			this.installBrowseButton.UseVisualStyleBackColor = true;
			this.installBrowseButton.Click += new System.EventHandler(this.browseInstallButton_Click);
			// 
			// DownloadPage
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.checkBoxPromptBeforeLogOff);
			this.Controls.Add(this.installBrowseButton);
			this.Controls.Add(this.browseButton);
			this.Controls.Add(this.installDirectoryTextBox);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.pathTextBox);
			this.Controls.Add(this.label1);
			this.Name = "DownloadPage";
			this.Size = new System.Drawing.Size(416, 336);
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		public DownloadPage()
		{
			InitializeComponent();

			// The text is filled in before TextChanged is hooked, so loading the saved folder does
			// not mark the page dirty.
			pathTextBox.Text = ApplicationState.Instance.ProfileOptions.DownloadFolder;
			pathTextBox.TextChanged += new EventHandler(pathTextBox_TextChanged);

			installDirectoryTextBox.Text = ApplicationState.Instance.ProfileOptions.GameInstallFolder;
			installDirectoryTextBox.TextChanged += new EventHandler(installDirectoryTextBox_TextChanged);

			checkBoxPromptBeforeLogOff.Checked = ApplicationState.Instance.ProfileOptions.PromptBeforeLogOff;
		}

		void pathTextBox_TextChanged(object sender, EventArgs e)
		{
			// Trimmed and compared case-insensitively, so edits to case or surrounding spaces
			// alone leave the page clean.
			string text = pathTextBox.Text.Trim();
			// For example, with a saved folder of C:\Downloads, the text " c:\downloads " trims to
			// c:\downloads and compares equal ignoring case, so SetDirty(false) is called.
			SetDirty(String.Compare(text, ApplicationState.Instance.ProfileOptions.DownloadFolder, true) != 0);
		}

		void installDirectoryTextBox_TextChanged(object sender, EventArgs e)
		{
			string text = installDirectoryTextBox.Text.Trim();
			SetDirty(String.Compare(text, ApplicationState.Instance.ProfileOptions.GameInstallFolder, true) != 0);
		}

		public override bool OnApply()
		{
			// The text is stored as typed, untrimmed, although the dirty check trimmed it.
			ApplicationState.Instance.ProfileOptions.DownloadFolder = pathTextBox.Text;
			// The downloader's default directory is updated together with the profile option, so
			// new downloads use the new folder.
			BelbeTia.Downloader.Record.DefaultDirectory = pathTextBox.Text;

            ApplicationState.Instance.ProfileOptions.GameInstallFolder = installDirectoryTextBox.Text;

			ApplicationState.Instance.ProfileOptions.PromptBeforeLogOff = checkBoxPromptBeforeLogOff.Checked;

			return base.OnApply();
		}

		private void browseButton_Click(object sender, EventArgs e)
		{
			// Assigning Text also raises TextChanged, which compares the trimmed text. This call
			// compares the text as it stands.
			pathTextBox.Text = ChooseFolder(pathTextBox.Text);
			SetDirty(String.Compare(pathTextBox.Text, ApplicationState.Instance.ProfileOptions.DownloadFolder, true) != 0);
		}

		public static string ChooseFolder(string path)
		{
            return ChooseFolder(path, "Choose a directory for your downloaded files.");
		}

        /// <summary>
        /// Returns the given path unchanged when the dialog is cancelled, so callers can assign the
        /// result directly.
        /// </summary>
        public static string ChooseFolder(string path, string description)
        {
            // The using block disposes the dialog on both the OK return and the cancel
            // fall-through.
            using (FolderBrowserDialog folderDlg = new FolderBrowserDialog())
            {
                folderDlg.Description = description;
                folderDlg.ShowNewFolderButton = true;
                // Seeding SelectedPath opens the dialog at the folder currently in the text box.
                folderDlg.SelectedPath = path;
                if (folderDlg.ShowDialog() == DialogResult.OK)
                {
                    return folderDlg.SelectedPath;
                }
            }
            return path;
        }

        private void browseInstallButton_Click(object sender, EventArgs e)
        {
            installDirectoryTextBox.Text = ChooseFolder(installDirectoryTextBox.Text, "Choose a location to install games. \nComrade will pass this location to game installers if they support it");
            // This runs after the TextChanged check raised by the assignment above, so this
            // untrimmed comparison decides the final dirty state.
            SetDirty(String.Compare(installDirectoryTextBox.Text, ApplicationState.Instance.ProfileOptions.GameInstallFolder, true) != 0);
        }
    }
}
