/*
 * Routed command that is enabled for an int profile ID found in the connection's Buddies, and only
 * while connected. Executing opens ApplicationState's remove/ignore form for that ID with false as
 * the flag, where BlockBuddyCommand passes true.
 */
using System;
using System.Linq;
using BelbeTia.Presence;

namespace Comrade.UI.WPF
{
    public class DeleteBuddyCommand : ComradeRoutedCommand
    {
        protected override bool OnCanExecute(object parameter)
        {
            if (!(parameter is int) || ApplicationState.Instance.Connection == null)
                return false;

            return ApplicationState.Instance.Connection.Buddies.Contains((int)parameter);
        }

        protected override void OnExecute(object parameter)
        {
            int profileId = -1;
            if (parameter is int)
                profileId = (int)parameter;
            else
                return;
                       
            ApplicationState.Instance.ShowRemoveIgnoreForm(profileId, false);
        }
    }
}
