/*
 * Always-enabled routed command that shows a player profile in HomeWindow. Null means the
 * connected profile, while an int or a string holding one names another profile.
 */
using System.Windows;
using System.Windows.Controls;
using BelbeTia.Presence;
using Comrade.UI.WPF.Controls;

namespace Comrade.UI.WPF
{
    public class ShowPlayerProfileCommand : ComradeRoutedCommand
    {
        protected override bool OnCanExecute(object parameter)
        {
            return true;
        }

        protected override void OnExecute(object parameter)
        {
            if (parameter == null)
            {
                HomeWindow.ShowProfile(ApplicationState.Instance.Connection.ConnectedProfile.ID);
                return;
            }

            // "1234" becomes 1234. An unparsable string stays a string, and the type check below
            // drops it.
            if (parameter is string)
            {
                int profileIdFromString = 0;
                if (int.TryParse((string)parameter, out profileIdFromString))
                    parameter = profileIdFromString;
            }

            if (!(parameter is int))
                return;

            HomeWindow.ShowProfile((int)parameter);
        }
    }
}
