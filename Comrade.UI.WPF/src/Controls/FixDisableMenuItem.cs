using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Comrade.UI.WPF.Controls
{
	/// <summary>
	/// A menu item whose sub-items show whether their commands can run now. WPF asks a command
	/// again only when the command manager sees input or focus change, so an item whose command
	/// became runnable (or stopped being so) while its menu was closed would open greyed out (or
	/// not); opening the sub-menu makes every command be asked again.
	/// </summary>
	public class FixDisableMenuItem : MenuItem
	{
		protected override void OnSubmenuOpened(RoutedEventArgs e)
		{
			CommandManager.InvalidateRequerySuggested();
			base.OnSubmenuOpened(e);
		}
	}
}
