/*
 * Routed command that is enabled only for a Service that ApplicationState.Instance.CanQueryGame
 * accepts. Executing passes that Service to AutoJoinForm.LaunchAutoJoin, and a parameter that is
 * not a Service does nothing.
 */
using BelbeTia.Core;
using BelbeTia.Services;
using Comrade.SmartMatch;

namespace Comrade.UI.WPF
{
    public class AutoJoinCommand : ComradeRoutedCommand
    {
        protected override bool OnCanExecute(object parameter)
        {
            Service service = parameter as Service;
            return service != null && ApplicationState.Instance.CanQueryGame(service);
        }

        protected override void OnExecute(object parameter)
        {
            Service service = parameter as Service;
            if (service == null)
                return;

            AutoJoinForm.LaunchAutoJoin(service);
        }
    }
}
