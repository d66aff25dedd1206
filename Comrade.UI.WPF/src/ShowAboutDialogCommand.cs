/*
 * An always-enabled command labelled "_About Comrade..." that opens the about dialog through
 * ApplicationState.Instance.ShowAbout.
 */
namespace Comrade.UI.WPF
{
	public class ShowAboutDialogCommand:ComradeRoutedCommand
	{
		public ShowAboutDialogCommand()
		{
			this.Text = "_About Comrade...";
		}
		
		#region implemented abstract members of ComradeRoutedCommand
		protected override bool OnCanExecute(object parameter = null)
		{
			return true;
		}

		protected override void OnExecute(object parameter = null)
		{
			ApplicationState.Instance.ShowAbout();
		}
		#endregion
		
	}
}
