/*
 * An always-enabled command labelled "Show My _Files" that only raises UIEvents.OnShowFiles and
 * leaves the response to its handlers.
 */
namespace Comrade.UI.WPF
{
	public class ShowFilesCommand:ComradeRoutedCommand
	{
		public ShowFilesCommand()
		{
			this.Text = "Show My _Files";
		}
		
		#region implemented abstract members of ComradeRoutedCommand
		protected override bool OnCanExecute(object parameter = null)
		{
			return true;
		}

		protected override void OnExecute(object parameter = null)
		{
			UIEvents.OnShowFiles();
		}
		#endregion
		
	}
}
