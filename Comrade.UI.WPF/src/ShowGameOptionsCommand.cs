/*
 * Always-enabled routed command that passes its parameter to ApplicationState.GameOptions as a
 * Service, or as null when it is not one.
 */
using BelbeTia.Services;

namespace Comrade.UI.WPF
{
    public class ShowGameOptionsCommand : ComradeRoutedCommand
    {
        protected override bool OnCanExecute(object parameter)
        {
            return true;
        }

        protected override void OnExecute(object parameter)
        {
            Service service = parameter as Service;
            ApplicationState.Instance.GameOptions(service);
        }
    }
}
