/*
 * Lists a profile's games in a list view whose order comes from the saved profile option
 * PlayerInfoSelectedSortGames. sort() rebuilds the view's sort descriptions from that option and
 * runs at construction and again when the list view loads. The sort combo box shows the saved
 * option when it loads, and a new choice is written back before the list is sorted again.
 * Selecting a row hands that row to the list's context menu, and a game-stats click passes the
 * row's service ID with ProfileID to HomeWindow.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using Comrade.ProfileOptionsEnums;
using BelbeTia.Services;

namespace Comrade.UI.WPF.Controls
{
    /// <summary>
    /// Interaction logic for GamesListFriends.xaml
    /// </summary>
    public partial class GamesListFriends : UserControl
    {
        #region Dependency Properties

        /// <summary>
        /// Defaults to -1 when no profile is bound, and that value goes unchanged to the game-stats
        /// page.
        /// </summary>
        public static readonly DependencyProperty ProfileIDProperty =
            DependencyProperty.Register("ProfileID", typeof(int), typeof(GamesListFriends), new FrameworkPropertyMetadata(-1));

        public int ProfileID
        {
            get { return (int)GetValue(ProfileIDProperty); }
            set { SetValue(ProfileIDProperty, value); }
        }

        public static readonly DependencyProperty ListProperty =
            DependencyProperty.Register(
            "List", typeof(ObservableCollection<ServiceItem>), typeof(GamesListFriends), new FrameworkPropertyMetadata(null));

        #endregion
    
        #region Construction
        public GamesListFriends()
        {
            InitializeComponent();
            // Applies the saved order right away; listview_Loaded applies it again once the list
            // view has loaded.
            sort();
        }
        #endregion
    
        #region Functionality

        public ObservableCollection<ServiceItem> List
        {
            get { return (ObservableCollection<ServiceItem>)GetValue(ListProperty); }
            set { SetValue(ListProperty, value); }
        }

        void sort()
        {
            // Returns without sorting while no list view element is set.
            if (listview == null)
                return;

            string option;
            // Only Installed adds a leading sort key; every other option sorts by name alone.
            switch (ApplicationState.Instance.ProfileOptions.PlayerInfoSelectedSortGames)
            {
                case PlayerInfoSortGames.Installed:
                    option = "Service.Installed";
                    break;
                default:
                    option = null;
                    break;
            }

            // DeferRefresh holds back the view's refresh until the block ends, so clearing and
            // adding keys causes a single re-sort.
            using (listview.Items.DeferRefresh())
            {
                // Clearing first keeps repeated calls from stacking duplicate keys.
                listview.Items.SortDescriptions.Clear();

                if (option != null)
                    listview.Items.SortDescriptions.Add(new SortDescription(option, ListSortDirection.Descending));

                // Name is always the last key. For example, with Installed chosen, rows sort by
                // Service.Installed descending and then by CommonName from A to Z.
                listview.Items.SortDescriptions.Add(new SortDescription("Service.CommonName", ListSortDirection.Ascending));
            }
        }

        void listview_Loaded(object sender, RoutedEventArgs e)
        {
            sort();
        }

        #endregion Functionality

        #region EventHandlers

        void sort_Loaded(object sender, RoutedEventArgs e)
        {
            ComboBox cbox = sender as ComboBox;
            if (sender == null)
                return;

            cbox.SelectedValue = App.State.ProfileOptions.PlayerInfoSelectedSortGames;
        }

        void sort_Unloaded(object sender, RoutedEventArgs e)
        {
            ComboBox cbox = sender as ComboBox;
            if (sender == null)
                return;

            // A null value makes sort_SelectionChanged return early, so unloading the box leaves
            // the saved option as it was.
            cbox.SelectedValue = null;
        }

        void sort_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox cbox = sender as ComboBox;
            if (sender == null || cbox.SelectedValue == null)
                return;

            // Ignores selection changes raised while the box is not loaded.
            if (!cbox.IsLoaded)
                return;

            if (e.AddedItems.Count > 0)
            {
                ComboBoxItem item = e.AddedItems[0] as ComboBoxItem;
                if (item != null)
                {
                    // Tag must hold a PlayerInfoSortGames value or this cast throws; the stored
                    // option is what sort() reads next.
                    App.State.ProfileOptions.PlayerInfoSelectedSortGames = (PlayerInfoSortGames)item.Tag;
                    sort();
                }
            }
        }

        private void ProfileGameStats_Click(object sender, EventArgs e)
        {
            // the context is a element whose data context we need
            FrameworkContentElement element = sender as FrameworkContentElement;
            if (element == null)
                return;

            // the data context is the service we need
            // uses the current profile we are viewing
            ServiceItem serviceItem = element.DataContext as ServiceItem;
            if (serviceItem == null)
                return;

            // Opens the stats page for this service and the viewed profile through HomeWindow's
            // navigation.
            HomeWindow.ShowProfileGameStats(serviceItem.Service.ID, ProfileID);
        }
        #endregion

        /// <summary>
        /// When a user selects a game, fill in the context menu so it
        /// knows current info.
        /// </summary>
        private void listview_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // we just want the object it is bound to
            ItemsControl control = sender as ItemsControl;
            if (control == null || control.ContextMenu == null)
                return;

            // The menu's data context follows the first newly selected row and is cleared when
            // nothing was added, so menu items bind to the current game.
            if (e.AddedItems.Count > 0)
                control.ContextMenu.DataContext = e.AddedItems[0];
            else
                control.ContextMenu.DataContext = null;
        }
    }
}
