/*
 * An always-enabled command, labelled "Start Comrade when Windows Starts", that flips
 * Options.Instance.AutoStart each time it runs.
 */
namespace Comrade.UI.WPF
{
	public class ToggleComradeAutoStartCommand:ComradeRoutedCommand
	{
		#region implemented abstract members of ComradeRoutedCommand

		public ToggleComradeAutoStartCommand()
		{
			this.Text = "Start Comrade when Windows Starts";
		}
		
		protected override bool OnCanExecute(object parameter = null)
		{
			return true;
		}

		protected override void OnExecute(object parameter = null)
		{
			Options.Instance.AutoStart = !Options.Instance.AutoStart;
		}
		#endregion		
	}
}
