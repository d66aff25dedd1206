/*
 * Always-enabled routed command that shows the FindComradeWindow instance. Its constructor
 * registers Ctrl+F as its gesture and sets its own Text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Comrade.UI.WPF
{
    public class ShowFindComradeCommand : ComradeRoutedCommand
    {
        public ShowFindComradeCommand()
            : base()
        {
            this.InputGestures.Add(new KeyGesture(Key.F, ModifierKeys.Control));
            this.Text = "_Find & Add Comrades...";
        }

        protected override bool OnCanExecute(object parameter)
        {
            return true;
        }

        protected override void OnExecute(object parameter)
        {
            FindComradeWindow.Instance.Show();

            // The window is shown first and then switched. A FindComradeActiveTab parameter
            // selects the tab, and any other value leaves ActiveTab unchanged.
            if (parameter is FindComradeActiveTab)
                FindComradeWindow.Instance.ActiveTab = (FindComradeActiveTab)parameter;
        }
    }
}
