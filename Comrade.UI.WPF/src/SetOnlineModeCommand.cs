/*
 * Switches the user's online mode while the connection is up.
 */
using System;
using BelbeTia.Presence;

namespace Comrade.UI.WPF
{
	public class SetOnlineModeCommand:ComradeRoutedCommand
	{
		#region implemented abstract members of ComradeRoutedCommand
		protected override bool OnCanExecute(object parameter = null)
		{
			return ApplicationState.Instance.Connection.IsConnected;
		}

		protected override void OnExecute(object parameter = null)
		{
			// Checks the connection again, so a call made after disconnecting does nothing.
			if(!OnCanExecute(parameter))	
				return;
			
			OnlineMode mode;
			// Null, a non-string parameter or a string that names no OnlineMode member makes the
			// cast or Enum.Parse throw, and the mode then defaults to Online.
			try
			{
				mode = (OnlineMode)Enum.Parse(typeof(OnlineMode),(string)parameter);
			}
			catch
			{
				mode = OnlineMode.Online;
			}
			ApplicationState.Instance.SetOnlineMode(mode);
		}
		#endregion
		
	}
}
