/*
 * Shows the what's-new content through ApplicationState.Instance.ShowWhatsNew.
 */
namespace Comrade.UI.WPF
{
	public class ShowWhatsNewCommand:ComradeRoutedCommand
	{
		public ShowWhatsNewCommand()
		{
			this.Text = "Show What's _New...";
		}
		#region implemented abstract members of ComradeRoutedCommand
		protected override bool OnCanExecute(object parameter = null)
		{
			return true;
		}

		protected override void OnExecute(object parameter = null)
		{
			// Only a string parameter equal to "true", ignoring case, sets alwaysShow; any other
			// value, null included, passes false.
			bool alwaysShow = false;
			if(parameter is string)
			{
				alwaysShow = string.Compare((string)parameter,"true",true) == 0;
			}
			ApplicationState.Instance.ShowWhatsNew(alwaysShow);
		}
		#endregion
	}
}
