/*
 * Raises UIEvents.OnShowGames with a name taken from the element that fired the command.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Comrade.UI.WPF
{
	public class ShowGamesCommand:ComradeRoutedCommand
	{
		public ShowGamesCommand()
		{
			this.Text = "Show My _Games";
		}

		#region implemented abstract members of ComradeRoutedCommand
		protected override bool OnCanExecute(object parameter = null)
		{
			return true;
		}

		/// <summary>
		/// Expects the routed ExecutedRoutedEventArgs rather than a plain parameter; anything else
		/// returns without raising the event.
		/// </summary>
		protected override void OnExecute(object eventArgs)
		{
			ExecutedRoutedEventArgs eea = eventArgs as ExecutedRoutedEventArgs;
			if(eea == null)
				return;
			string command = null;
			if(eea.OriginalSource is FrameworkElement)
			{
				FrameworkElement fe = (FrameworkElement)eea.OriginalSource;
				// The element's Name is passed on unchanged, and a source that is not a
				// FrameworkElement passes null.
				command = fe.Name;
				//special case for <Me> to show current game selected
				if(string.Equals(command,"me",StringComparison.OrdinalIgnoreCase))
				{
					// For an element named "me" in any letter case, the short type name is used
					// instead: a type ending in ".GameItem" gives "MyGamesGameItem".
					command = fe.GetType().ToString();
					int pos = command.LastIndexOf('.');
					if(pos > 0)
						command = command.Substring(pos+1);
					command = "MyGames" + command;
				}
			}
			UIEvents.OnShowGames(command);
		}
		#endregion
		
	}
}
