/*
 * Routed command that is enabled for any Service parameter. On execute it gets that service's
 * address from ApplicationState.CompeteURL and opens it with GotoURL; a parameter that is not a
 * Service does nothing.
 */
using BelbeTia.Core;
using BelbeTia.Services;

namespace Comrade.UI.WPF
{
    public class ArenaCompeteCommand : ComradeRoutedCommand
    {
        protected override bool OnCanExecute(object parameter)
        {
            return parameter is Service;
        }

        protected override void OnExecute(object parameter)
        {            
            Service service = parameter as Service;
            if (service == null)
                return;

            ApplicationState.GotoURL(ApplicationState.CompeteURL(service));
        }
    }
}
