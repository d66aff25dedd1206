/*
 * An always-enabled command that brings up the main window by calling App.State.ShowMainWindow
 * with false.
 */
namespace Comrade.UI.WPF
{
	public class ShowBuddyListCommand:ComradeRoutedCommand
	{
		#region implemented abstract members of ComradeRoutedCommand
		protected override bool OnCanExecute(object parameter = null)
		{
			return true;
		}

		protected override void OnExecute(object parameter = null)
		{
			App.State.ShowMainWindow(false);
		}
		#endregion
	}
}
