/*
 * Shows the signed-in user's home panel. It builds a BuddyItem profile for the connected account
 * before the XAML loads, and routes clicks to the home window's profile and find-buddy views.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace Comrade.UI.WPF.Controls
{
    public partial class BuddyHomeControl : UserControl
    {
        private BuddyItem buddyItem;

        public BuddyHomeControl()
        {
            initProfile();
            this.InitializeComponent();
        }
        public BuddyItem Profile { get { return buddyItem; } }

        /// <summary>
        /// Without state, a connection or a connected profile, this falls back to ID -1 and the
        /// name User; otherwise only the ID is copied.
        /// </summary>
        public void initProfile()
        {
            buddyItem = new BuddyItem();
            if (App.State != null && App.State.Connection != null && App.State.Connection.ConnectedProfile != null)
            {
                buddyItem.ID = App.State.Connection.ConnectedProfile.ID;
            }
            else
            {
                buddyItem.ID = -1;
                buddyItem.Name = "User";
            }
        }


        /// <summary>
        /// Lets only BuddyItem entries through the collection view.
        /// </summary>
        private void FilterBuddies(object sender, FilterEventArgs e)
        {
            e.Accepted = e.Item is BuddyItem;
        }
        protected void SelectProfileClick(object sender, MouseButtonEventArgs e)
        {
            HomeWindow.ShowProfile(-1);
        }

        protected void FindBuddiesClick(object sender, RoutedEventArgs e)
        {
            HomeWindow.ShowFindBuddy();
        }
    }
}
