/*
 * Exits the application through App.State, and is enabled only while App.State.CanExitApplication
 * says exiting is allowed.
 */
namespace Comrade.UI.WPF
{
	public class CloseComradeCommand:ComradeRoutedCommand
	{
		#region implemented abstract members of ComradeRoutedCommand
		protected override bool OnCanExecute(object parameter = null)
		{
			return App.State.CanExitApplication();
		}

		protected override void OnExecute(object parameter = null)
		{
			App.State.ExitApplication();
		}
		#endregion
		
	}
}
