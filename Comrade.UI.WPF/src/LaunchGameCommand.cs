/*
 * Routed command that launches a game for a Service parameter. It is enabled only when
 * ApplicationState.CanLaunchGame approves the service with the flags true, false, false. Executing
 * hands the service to ApplicationState.LaunchGame, and parameters that are not a Service are
 * ignored.
 */
using BelbeTia.Core;
using BelbeTia.Services;
using BelbeTia.Presence;
using BelbeTia.Servers;

namespace Comrade.UI.WPF
{
    public class LaunchGameCommand : ComradeRoutedCommand
    {
        protected override bool OnCanExecute(object parameter)
        {
            Service service = parameter as Service;
            if (service == null)
                return false;

            return ApplicationState.Instance.CanLaunchGame(service, true, false, false);
        }

        protected override void OnExecute(object parameter)
        {
            Service service = parameter as Service;
            if (service == null)
                return;

            ApplicationState.Instance.LaunchGame(service);
        }
    }
}
