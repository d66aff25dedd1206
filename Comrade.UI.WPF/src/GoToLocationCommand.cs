/*
 * Routed command that navigates to a Location, a ServerData or a string location.
 * ComradeRoutedCommand.HandleExecuted passes it the whole ExecutedRoutedEventArgs. OnExecute
 * therefore reads the parameter from those args and takes the Name of the originating
 * FrameworkElement as extra context for string targets.
 */
using System.Windows.Input;
using BelbeTia.Core;
using System.Windows;
using BelbeTia.Servers;
using BelbeTia.Presence;

namespace Comrade.UI.WPF
{
    public class GoToLocationCommand : ComradeRoutedCommand
    {
        protected override bool OnCanExecute(object parameter)
        {
            // A string or a Location is enabled only if ApplicationState.CanGoToLocation accepts
            // it, while any ServerData is always enabled.
            if (parameter is string && ApplicationState.Instance != null)
                return ApplicationState.Instance.CanGoToLocation((string)parameter);
            else if (parameter is Location)
                return ApplicationState.Instance.CanGoToLocation(parameter as Location);
            else if (parameter is ServerData)
                return true;
            else 
                return false;
        }

        protected override void OnExecute(object eventArgs)
        {
            ExecutedRoutedEventArgs e = eventArgs as ExecutedRoutedEventArgs;

            if (e == null)
                return;

            string moreInfoLocation = null;

            if (e.OriginalSource is FrameworkElement)
            {
                FrameworkElement sourceElement = (FrameworkElement)e.OriginalSource;
                moreInfoLocation = sourceElement.Name;
            }

            // The parameter is tried in the order Location, ServerData, string. Only the string
            // branch passes the source element's Name, and the Location branch passes null.
            Location location = e.Parameter as Location;

            if (location != null)
            {
                ApplicationState.Instance.GoToLocation(location, null);
                return;
            }

            ServerData server = e.Parameter as ServerData;
            if (server != null)
            {
                ApplicationState.Instance.GoToLocation(server);
                return;
            }

            string s = e.Parameter as string;
            if (s != null)
            {
                Location parameterLocation = Location.Create(s);
                ApplicationState.Instance.GoToLocation(parameterLocation, moreInfoLocation);
                return;
            }
        }
    }
}
