/*
 * Code-behind for a game list whose handlers read the game from the sender control's DataContext.
 * They launch the game behind a clicked or double-clicked item, and open a smart-match page
 * animated from the item's position. They also filter a collection view so that installed retail
 * games are dropped, scroll the list to a chosen product group's offset, and navigate to the
 * find-games sub-page.
 */
namespace Comrade.UI.WPF.Controls
{
    using Comrade.Functions;
    using Comrade.UI.WPF.Pages;
    using Comrade.UI.WPF.SmartMatch;
    using BelbeTia.Controls.WPF;
    using BelbeTia.Core;
    using BelbeTia.Servers;
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Media.Animation;

    public partial class GameListControl : UserControl
    {
        public GameListControl()
        {
            this.InitializeComponent();
        }

        private void GameListControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void ItemDoubleClick(object sender, RoutedEventArgs e)
        {
            // The sender is cast to Control, so a sender of another type becomes null and
            // ClickLaunch then does nothing.
            ClickLaunch(sender as Control, null);
        }

        private void ClickSmartMatch(object sender, RoutedEventArgs e)
        {
            LaunchSmartMatch(sender as Control);
        }

        private void LaunchSmartMatch(Control ctrl)
        {
            Game game = ctrl.DataContext as Game;
            if (game != null)
            {
                double w = RenderSize.Width;
                double h = RenderSize.Height;
                // The item's top-left corner in this control's coordinates; its X offset is passed
                // to NavigateFromPoint along with this control's size.
                Point p = ctrl.TranslatePoint(new Point(), this);

                SmartMatchPage page = new SmartMatchPage();
                page.ApplyNavigationParams(new SmartMatchPageNavigationParams(SmartMatchPageOptions.None, game));
                // Passes this control's height and width, the item's X offset and a 350 ms
                // duration to the main window's animated navigation.
                WpfHelper.Find<MainWindow>().NavigateFromPoint(page,
                   h, 0, w, h, p.X, h, TimeSpan.FromMilliseconds(350));
            }
        }

        private void ClickLaunch(object sender, RoutedEventArgs e)
        {
            if (sender as Control != null)
            {
                // A RetailGame context is launched as a RetailGame; any other context goes through
                // AsVar<LocalGame>. The Acedia preference is passed to Launch either way.
                if ((sender as Control).DataContext as RetailGame != null)
                    (sender as Control).DataContext.AsVar<RetailGame>(g => g.Launch(XBox.Preferences.Acedia));
                else
                    (sender as Control).DataContext.AsVar<LocalGame>(g => g.Launch(XBox.Preferences.Acedia));
            }
        }

        private void FilterInstalledGames(object sender, FilterEventArgs e)
        {
            // Only items already accepted by earlier filters are reconsidered: non-retail items
            // stay accepted, and retail items pass only when they are not installed.
            if (e.Accepted)
            {
                if ((e.Item as RetailGame) == null)
                    e.Accepted = true;
                else
                    e.Accepted = !((e.Item as RetailGame).IsInstalled);
            }
        }

        private void ComboSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            // Only the first newly selected item is used; a selection change with no added items
            // does nothing.
            if (args.AddedItems.Count > 0)
            {
                ProductGroup group = args.AddedItems[0] as ProductGroup;
                if (group != null)
                {
                    // The group's Offset is used directly as the list box's vertical scroll
                    // offset.
                    lstboxView.ScrollToVerticalOffset(group.Offset);
                }
            }
        }

        private void FindGamesClick(object sender, RoutedEventArgs e)
        {
            Navigation.NavigateToSubPage(TabPageOptions.FindGames);
        }
    }
}
