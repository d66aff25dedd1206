using BelbeTia.Services;

namespace Comrade.UI.WPF
{
	/// <summary>
	/// Enabled only when the command parameter is a BelbeTia Service.
	/// </summary>
	public class BrowseGameInfoCommand:ComradeRoutedCommand
	{
		#region implemented abstract members of ComradeRoutedCommand
		protected override bool OnCanExecute(object parameter = null)
		{
			return (parameter is Service);
		}

		protected override void OnExecute(object parameter = null)
		{
			// Execute can be reached with a parameter CanExecute never saw, so anything that is
			// not a Service is ignored here.
			Service service = parameter as Service;
			if(service == null)
				return;
			ApplicationState.GetGameInfo(service);
		}
		#endregion
		
	}
}
