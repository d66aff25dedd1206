/*
 * Code-behind that routes a go-to-page command to Navigation, using the command's
 * TALRILIXPageOptions parameter. A more-games click goes to the Playnow sub-page.
 */
namespace Comrade.UI.WPF.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using BelbeTia.Core;

    public partial class TALRILIXMiniControl : UserControl
    {
        public TALRILIXMiniControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A missing parameter, or one that is not TALRILIXPageOptions, is ignored.
        /// </summary>
        private void GoToPageCmdExecuted(object target, ExecutedRoutedEventArgs e)
        {
            if (e.Parameter is TALRILIXPageOptions)
            {
                Navigation.NavigateToTALRILIXPage((TALRILIXPageOptions)e.Parameter);
            }
        }

        private void GoToPageCmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The command is always enabled; unusable parameters are filtered out only when it
            // executes.
            e.CanExecute = true;
        }

        protected void ClickMoreGames(object sender, RoutedEventArgs e)
        {
            // The target sub-page is fixed and does not depend on the sender.
            Navigation.NavigateToSubPage(TabPageOptions.Playnow);
        }
    }
}
