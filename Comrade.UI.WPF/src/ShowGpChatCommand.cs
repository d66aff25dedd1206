/*
 * Routed command that opens a chat session for an int profile ID. The ID must be a buddy on the
 * connection or be listed in BigBuddyManager.BigBuddies.
 */
using System;
using System.Linq;
using BelbeTia.Presence;

namespace Comrade.UI.WPF
{
    public class ShowGpChatCommand : ComradeRoutedCommand
    {
        protected override bool OnCanExecute(object parameter)
        {
            if(parameter is int)
                return ApplicationState.Instance.Connection.IsBuddy((int)parameter)
                    || ApplicationState.Instance.BigBuddyManager.BigBuddies.Contains((int)parameter);
            
            return false;
        }

        protected override void OnExecute(object parameter)
        {
            if (!(parameter is int))
                return;

            // The membership test is repeated here, so Execute alone never opens a session for any
            // other profile.
            if(ApplicationState.Instance.Connection.IsBuddy((int)parameter)
                    || ApplicationState.Instance.BigBuddyManager.BigBuddies.Contains((int)parameter))
                ApplicationState.Instance.CreateGpSession((int)parameter);
        }
    }
}
