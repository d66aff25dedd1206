/*
 * Routed command that opens the SmartMatch favorites view for a Service. It is enabled only if the
 * game can be queried and the ProfileServers for that service holds at least one favorite, so an
 * empty list disables it.
 */
using BelbeTia.Services;
using Comrade.SmartMatch;

namespace Comrade.UI.WPF
{
    public class ShowSmartMatchFavoritesCommand : ComradeRoutedCommand
    {
        protected override bool OnCanExecute(object parameter)
        {
            Service service = parameter as Service;
            if (service == null || !ApplicationState.Instance.CanQueryGame(service))
                return false;
            // Check the state of the list of favorites
            ProfileServers servers = ProfileServers.Get(service);

            return servers.Favorites.Count > 0;            
        }

        protected override void OnExecute(object parameter)
        {
            Service service = parameter as Service;
            if (service == null)
                return;
            HomeWindow.ShowSmartMatchFavorites(service);            
        }
    }
}
