/*
 * Code-behind for a user control whose constructor only loads its XAML content.
 */
using System.Windows;
using System.Windows.Controls;


namespace Comrade.UI.WPF.Controls
{
	public partial class SmartMatchInformation : UserControl
	{
		public SmartMatchInformation()
		{
			InitializeComponent();
		}
	}
}
