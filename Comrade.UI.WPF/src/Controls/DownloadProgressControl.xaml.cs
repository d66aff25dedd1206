using System.Windows;
using System.Windows.Controls;

namespace Comrade.UI.WPF.Controls
{
	/// <summary>
	/// Interaction logic for DownloadProgressControl.xaml
	/// </summary>
	public partial class DownloadProgressControl : UserControl
	{
		public DownloadProgressControl()
		{
			// Loads DownloadProgressControl.xaml; skipping this call leaves the control with no
			// content.
			this.InitializeComponent();
		}
	}
}
