/*
 * Always-enabled routed command that ignores its parameter and opens a fixed ambassadors page
 * through ApplicationState.Instance.GotoURL.
 */
namespace Comrade.UI.WPF
{
    public class BrowseAmbassadorsCommand : ComradeRoutedCommand
    {
        protected override bool OnCanExecute(object parameter)
        {
            return true;
        }

        protected override void OnExecute(object parameter)
        {
            ApplicationState.Instance.GotoURL("http://comrade.gamenet.example/Ambassadors", true);
        }
    }
}
