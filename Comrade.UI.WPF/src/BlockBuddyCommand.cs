/*
 * Routed command that takes an int profile ID other than -1 and needs a live connection. A current
 * buddy gets the remove/ignore form, and any other profile is ignored directly through the
 * connection.
 */
using BelbeTia.Presence;

namespace Comrade.UI.WPF
{
    public class BlockBuddyCommand : ComradeRoutedCommand
    {
        protected override bool OnCanExecute(object parameter)
        {
            if (!(parameter is int))
                return false;

            return ((int)parameter != -1) && ApplicationState.Instance.Connection != null;
        }

        protected override void OnExecute(object parameter)
        {
            // Repeats the CanExecute test so the cast and the Connection use below never meet a
            // bad parameter or a null connection.
            if (!OnCanExecute(parameter))
                return;
            
            int profileId = (int)parameter;
            if (ApplicationState.Instance.Connection.IsBuddy(profileId))
            {
                ApplicationState.Instance.ShowRemoveIgnoreForm(profileId, true);
            }
            else
                ApplicationState.Instance.Connection.IgnoreProfile(profileId);
        }
    }
}
