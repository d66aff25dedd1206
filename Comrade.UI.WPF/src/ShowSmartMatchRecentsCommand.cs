/*
 * Routed command that opens the SmartMatch recents view for a Service. It is enabled only if the
 * game can be queried and the ProfileServers for that service lists at least one recent entry, so
 * zero recents disables it.
 */
using BelbeTia.Services;
using Comrade.SmartMatch;

namespace Comrade.UI.WPF
{
    public class ShowSmartMatchRecentsCommand : ComradeRoutedCommand
    {
        protected override bool OnCanExecute(object parameter)
        {
            Service service = parameter as Service;
            if (service == null || !ApplicationState.Instance.CanQueryGame(service))
                return false;
            // Check the state of the list of recents
            ProfileServers servers = ProfileServers.Get(service);
            return servers.Recents.Count > 0;
        }

        protected override void OnExecute(object parameter)
        {
            Service service = parameter as Service;
            if (service == null)
                return;
            HomeWindow.ShowSmartMatchRecents(service);            
        }
    }
}
