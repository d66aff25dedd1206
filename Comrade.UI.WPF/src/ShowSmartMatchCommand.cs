/*
 * Routed command that is enabled for a Service that ApplicationState.Instance.CanQueryGame
 * accepts. Executing shows HomeWindow's SmartMatch view for it, and parameters that are not a
 * Service are ignored.
 */
using BelbeTia.Services;
using BelbeTia.Core;

namespace Comrade.UI.WPF
{
    public class ShowSmartMatchCommand : ComradeRoutedCommand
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
            HomeWindow.ShowSmartMatch(service);
        }
    }
}
