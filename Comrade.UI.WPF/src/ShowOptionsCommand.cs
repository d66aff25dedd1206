/*
 * Always-enabled routed command that opens the options form at the page given by an OptionsPage
 * parameter. Null or any other value falls back to OptionsPage.General.
 */
using Comrade.Properties;

namespace Comrade.UI.WPF
{
    public class ShowOptionsCommand : ComradeRoutedCommand
    {
        public ShowOptionsCommand()
            : base()
        { }

        protected override bool OnCanExecute(object parameter)
        {
            return true;
        }

        protected override void OnExecute(object parameter)
        {
            if (parameter is OptionsPage)
            {
                ApplicationState.Instance.ShowOptionsForm((OptionsPage)parameter);
                return;
            }

            ApplicationState.Instance.ShowOptionsForm(OptionsPage.General);           
        }
    }
}
