/*
 * Opens the command parameter as a URL, using its ToString text, through ApplicationState.GotoURL;
 * any non-null parameter enables it.
 */
namespace Comrade.UI.WPF
{
	public class BrowseUrlCommand:ComradeRoutedCommand
	{
		#region implemented abstract members of ComradeRoutedCommand
		protected override bool OnCanExecute(object parameter = null)
		{
			return !(parameter == null);
		}

		protected override void OnExecute(object parameter = null)
		{
			ApplicationState.GotoURL(parameter.ToString());
		}
		#endregion
		
	}
}
