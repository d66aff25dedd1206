/*
 * Always-enabled routed command that ignores its parameter and calls
 * ApplicationState.Instance.ShowDetectForm. Its constructor sets the display Text, where the
 * underscore marks the access key.
 */
namespace Comrade.UI.WPF
{
    public class ShowDetectInstalledGamesCommand : ComradeRoutedCommand
    {
        public ShowDetectInstalledGamesCommand()
            : base()
        {
            Text = "Scan for _Installed Games...";
        }
        protected override bool OnCanExecute(object parameter)
        {
            return true;
        }

        protected override void OnExecute(object parameter)
        {
            ApplicationState.Instance.ShowDetectForm();
        }
    }
}
