using System.Windows;
using System.Windows.Controls;
using BelbeTia.Core;

namespace Comrade.UI.WPF.Controls
{
	/// <summary>
	/// Interaction logic for GameItemContextMenu.xaml
	/// </summary>
	public partial class GameItemContextMenu:ContextMenu
	{
		public GameItemContextMenu()
		{
			this.InitializeComponent();
		}
	}
}
