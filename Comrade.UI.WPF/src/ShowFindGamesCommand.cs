/*
 * Always-enabled routed command that ignores its parameter and calls HomeWindow.ShowFindGames.
 */
using System.Windows;
using System.Windows.Controls;

namespace Comrade.UI.WPF
{
    public class ShowFindGamesCommand : ComradeRoutedCommand
    {
        protected override bool OnCanExecute(object parameter)
        {
            return true;
        }

        protected override void OnExecute(object parameter)
        {
            HomeWindow.ShowFindGames();
        }
    }
}
