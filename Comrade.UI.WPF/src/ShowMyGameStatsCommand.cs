/*
 * Routed command that resolves its parameter with Utils.GetService. When that yields a Service, it
 * shows that game's stats for the connected profile through HomeWindow.ShowProfileGameStats.
 */
using BelbeTia.Services;

namespace Comrade.UI.WPF
{
    public class ShowMyGameStatsCommand : ComradeRoutedCommand
    {
        protected override bool OnCanExecute(object parameter)
        {
            Service service = Utils.GetService(parameter);
            return service != null;
        }

        protected override void OnExecute(object parameter)
        {
            Service service = Utils.GetService(parameter);
            if (service == null)
                return;

            HomeWindow.ShowProfileGameStats(service.ID, App.State.Connection.ConnectedProfile.ID);           
        }
    }
}
