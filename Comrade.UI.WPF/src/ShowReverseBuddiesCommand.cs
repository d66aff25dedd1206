/*
 * An always-enabled command labelled "W_hose Comrade am I?..." that opens the reverse buddies form
 * through ApplicationState.Instance.ShowReverseBuddiesForm.
 */
namespace Comrade.UI.WPF
{
	public class ShowReverseBuddiesCommand:ComradeRoutedCommand
	{
		public ShowReverseBuddiesCommand()
		{
			this.Text = "W_hose Comrade am I?...";
		}
		#region implemented abstract members of ComradeRoutedCommand
		protected override bool OnCanExecute(object parameter = null)
		{
			return true;
		}

		protected override void OnExecute(object parameter = null)
		{
			ApplicationState.Instance.ShowReverseBuddiesForm();
		}
		#endregion
		
	}
}
