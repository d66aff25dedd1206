using System.Windows;
using System.Windows.Controls;

namespace Comrade.UI.WPF.Controls
{
	/// <summary>
	/// Interaction logic for DigitalItemStateControl.xaml
	/// </summary>
	public partial class DigitalItemStateControl : UserControl
	{
		public DigitalItemStateControl()
		{
			// Loads DigitalItemStateControl.xaml; skipping this call leaves the control with no
			// content.
			this.InitializeComponent();
		}
	}
}
