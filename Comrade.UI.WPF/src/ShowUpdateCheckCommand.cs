/*
 * An always-enabled command labelled "Check for Comrade _Updates..." that starts the update check
 * by calling ApplicationState.Instance.ShowUpdateCheck with true.
 */
namespace Comrade.UI.WPF
{
	public class ShowUpdateCheckCommand:ComradeRoutedCommand
	{
		public ShowUpdateCheckCommand()
		{
			this.Text = "Check for Comrade _Updates...";
		}
		#region implemented abstract members of ComradeRoutedCommand
		protected override bool OnCanExecute(object parameter = null)
		{
			return true;
		}

		protected override void OnExecute(object parameter = null)
		{
			ApplicationState.Instance.ShowUpdateCheck(true);
		}
		#endregion
		
	}
}
