/*
 * Routed command that is enabled only while App.State.CanGoToLocation accepts
 * Information.Dynamic.ComradeStartupTutorials. Executing opens that location with GotoURL.
 */
using BelbeTia.Core;

namespace Comrade.UI.WPF
{
    public class HelpCommand : ComradeRoutedCommand
    {
        protected override bool OnCanExecute(object parameter)
        {
            if (App.State.CanGoToLocation(Information.Dynamic.ComradeStartupTutorials))
                return true;
            else
                return false;
        }

        protected override void OnExecute(object parameter)
        {
            // Rechecked so an Execute raised without a CanExecute query still does nothing.
            if (!OnCanExecute(parameter))
                return;

            App.State.GotoURL(Information.Dynamic.ComradeStartupTutorials, true);
        }
    }
}
