/*
 * Routed command that shows the game info control for a game given as a Service, an int service ID
 * or a numeric string. GetService does the resolving for both CanExecute and Execute, so the two
 * agree on what counts as a game.
 */
using BelbeTia.Services;
using BelbeTia.Core;

namespace Comrade.UI.WPF
{
    public class ShowGameInfoCommand : ComradeRoutedCommand
    {
        protected override bool OnCanExecute(object parameter)
        {
            Service service = GetService(parameter);
            return service != null;
        }

        protected override void OnExecute(object parameter)
        {
            Service service = GetService(parameter);
            if (service == null)
                return;

            HomeWindow.ShowGameInfoControl(service);            
        }

        /// <summary>
        /// "42" parses to 42 and is looked up with ServiceManager.GetFromID. A non-numeric string
        /// falls through to the final cast and yields null.
        /// </summary>
        protected static Service GetService(object parameter)
        {
            if (parameter is string)
            {
                int id = 0;
                if (int.TryParse((string)parameter, out id))
                    parameter = id;
            }

            if (parameter is int)
            {                
                parameter = ApplicationState.Instance.ServiceManager.GetFromID((int)parameter);
            }

            return parameter as Service;
        }
    }
}
