/*
 * Asks the connection to reconnect; it is enabled only while the connection state is exactly
 * Disconnected, so every other state leaves it disabled.
 */
using BelbeTia.Presence;

namespace Comrade.UI.WPF
{	
	public class ReconnectCommand:ComradeRoutedCommand
	{
		#region implemented abstract members of ComradeRoutedCommand
		protected override bool OnCanExecute(object parameter = null)
		{
			return App.State.Connection.State == ConnectionState.Disconnected;
		}

		protected override void OnExecute(object parameter = null)
		{
			App.State.Connection.Reconnect();			
		}
		#endregion	
	}
}
