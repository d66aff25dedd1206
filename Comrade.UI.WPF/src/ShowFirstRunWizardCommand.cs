/*
 * An always-enabled command labelled "Run Initial Set-up _Wizard..." that opens the first-run
 * wizard by calling ApplicationState.Instance.ShowFirstRunWizard with true.
 */
namespace Comrade.UI.WPF
{
	public class ShowFirstRunWizardCommand:ComradeRoutedCommand
	{
		public ShowFirstRunWizardCommand()
		{
			this.Text = "Run Initial Set-up _Wizard...";
		}
		#region implemented abstract members of ComradeRoutedCommand
		protected override bool OnCanExecute(object parameter = null)
		{
			return true;
		}

		protected override void OnExecute(object parameter = null)
		{
			ApplicationState.Instance.ShowFirstRunWizard(true);
		}
		#endregion
		
	}
}
