using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using BelbeTia.Presence;

namespace Comrade.UI.WPF.Controls
{
    /// <summary>
    /// Finding comrades: the search tab lists the players whose nick, email or name holds the
    /// text (BuddySearchInfo rows), the buddy sync tab the contacts of other messengers.
    /// </summary>
    public partial class FindBuddyControl : UserControl
    {
        private readonly ObservableCollection<BuddySearchInfo> found = new ObservableCollection<BuddySearchInfo>();

        public FindBuddyControl()
        {
            InitializeComponent();
            results.ItemsSource = found;
            Unloaded += delegate { clear(); };
        }

        /// <summary>
        /// The tab shown; the tabs are in the order of FindComradeActiveTab.
        /// </summary>
        public FindComradeActiveTab ActiveTab
        {
            get { return (FindComradeActiveTab)tabs.SelectedIndex; }
            set { tabs.SelectedIndex = (int)value; }
        }

        private void search_Click(object sender, RoutedEventArgs e)
        {
            clear();
            foreach (Profile profile in ApplicationState.Instance.Connection.SearchProfiles(searchText.Text.Trim()))
                found.Add(new BuddySearchInfo(ApplicationState.GetPerson(profile.ID), profile.Email, profile.FirstName, profile.LastName));
        }

        /// <summary>
        /// The rows follow their persons until they are dropped.
        /// </summary>
        private void clear()
        {
            foreach (BuddySearchInfo info in found)
                info.Unhook();
            found.Clear();
        }
    }
}
