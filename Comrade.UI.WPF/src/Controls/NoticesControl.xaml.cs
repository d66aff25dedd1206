using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows;
using BelbeTia.Core.Reactions;
using BelbeTia.Controls.WPF;
using BelbeTia.Core;

namespace Comrade.UI.WPF.Controls
{
	/// <summary>
	/// Interaction logic for NoticesControl.xaml
	/// </summary>
	public partial class NoticesControl : DockPanel
	{
		public NoticesControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Shared by the context menu item and the list double-click. It does nothing when no
		/// notice is selected.
		/// </summary>
		private void read_Click(object sender, EventArgs e)
		{
			// Grab the selected notice
			INotice i = list.SelectedItem as INotice;
			if (i == null)
				return;

			// Tell it to behave like it was being noticed.
			i.Notice();
		}

		private void filterNotices(object sender, FilterEventArgs e)
		{
			// Fleeting notices are hidden. The cast assumes every bound item is an INotice.
			e.Accepted = !((INotice)e.Item).Fleeting;
		}
	}
}
