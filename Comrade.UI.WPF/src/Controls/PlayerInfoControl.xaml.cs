/*
 * Code-behind for a player profile view. It owns one ProfileInfo and points it at the person whose
 * ID is in ProfileID: Person is set when ProfileID changes and on Loaded, and cleared on Unloaded,
 * so ProfileInfo attaches and detaches its own listeners. Each ProfileInfo change is raised again
 * as a change of every property of this control, and it queues one refresh of the sortedBuddyList
 * view at application-idle priority. The share button adds the buddy list and games to what the
 * connected profile publishes. The game stats link opens stats for the clicked service and this
 * player.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.ComponentModel;
using BelbeTia.Core;
using BelbeTia.GOA;
using BelbeTia.Presence;
using BelbeTia.Services;
using System.Windows.Threading;

namespace Comrade.UI.WPF.Controls
{
    /// <summary>
    /// Interaction logic for PlayerInfoControl.xaml
    /// </summary>
    public partial class PlayerInfoControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Created in the constructor and never replaced, so bindings to ProfileInfo always see the
        /// same object.
        /// </summary>
        ProfileInfo _profileInfo;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// ShowGames and ShowBuddies are read fresh on each get, with no cached value. They update
        /// when this control raises PropertyChanged: by name in ShareButton_Click, or for all
        /// properties from profileInfo_PropertyChanged.
        /// </summary>
        public bool ShowGames { get { return ApplicationState.Instance.ProfileOptions.SharedDataItems.HasFlag(MetaData.DataItems.Games); } }
        public bool ShowBuddies { get { return ApplicationState.Instance.Connection.ConnectedProfile.PublicMask.HasFlag(BelbeTia.GOA.GPPublicMask.buddyList); } }
        public ProfileInfo ProfileInfo
        {
            get { return _profileInfo; }
        }

        #region ProfileID Dependency Property

        /// <summary>
        /// The default is -1. OnProfileIDChanged runs only on a real change, so the constructor
        /// overload that takes an ID triggers it, but the default value does not.
        /// </summary>
        public static readonly DependencyProperty ProfileIDProperty = DependencyProperty.Register("ProfileID",
                                                                                                   typeof(int),
                                                                                                   typeof(PlayerInfoControl),
                                                                                                   new FrameworkPropertyMetadata(-1, OnProfileIDChanged));
        public int ProfileID
        {
            get { return (int)GetValue(ProfileIDProperty); }
            set { SetValue(ProfileIDProperty, value); }
        }

        static void OnProfileIDChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PlayerInfoControl ctrl = (PlayerInfoControl)d;

            // Assigning Person makes ProfileInfo unhook the previous person and hook the new one.
            // IsMe is set only here, so it stays null until ProfileID first changes.
            if (ctrl._profileInfo != null)
            {
                int id = (int)e.NewValue;
                ctrl._profileInfo.Person = ApplicationState.Instance.PeopleManager.GetPerson(id);
                ctrl.IsMe = ((int)e.NewValue == ApplicationState.Instance.Connection.ConnectedProfile.ID);
            }
        }

        #endregion

        #region IsMe Dependency Property

        public static readonly DependencyProperty IsMeProperty = DependencyProperty.Register("IsMe",
                                                                                             typeof(bool?),
                                                                                             typeof(PlayerInfoControl),
                                                                                             new FrameworkPropertyMetadata(null));

        public bool? IsMe
        {
            get { return (bool?)GetValue(IsMeProperty); }
            set { SetValue(IsMeProperty, value); }
        }

        #endregion

        /// <summary>
        /// True while an UpdateBuddyList call is queued on the dispatcher. It merges a burst of
        /// ProfileInfo changes into one refresh.
        /// </summary>
        private bool _refreshBuddyList = false;

        public PlayerInfoControl()
        {
            // Because this runs before InitializeComponent, a ProfileID set in XAML already
            // reaches _profileInfo instead of being skipped by the null check in
            // OnProfileIDChanged.
            _profileInfo = new ProfileInfo();
            _profileInfo.PropertyChanged += new PropertyChangedEventHandler(profileInfo_PropertyChanged);

            InitializeComponent();

            Unloaded += new RoutedEventHandler(PlayerInfoControl_Unloaded);
            Loaded += new RoutedEventHandler(PlayerInfoControl_Loaded);
        }

        public PlayerInfoControl(int profileId)
            : this()
        {
            // Set after the default constructor has run, so OnProfileIDChanged assigns the person
            // at once, unless the ID is -1.
            ProfileID = profileId;
        }

        private void profileInfo_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A null property name tells WPF bindings that every property of this control changed,
            // so all bindings that depend on ProfileInfo read their values again.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(null));

            // dont update the buddy list multiple times

            if (_refreshBuddyList)
                return;

            _refreshBuddyList = true;

            // ApplicationIdle priority delays the refresh until the dispatcher has finished its
            // pending work. For example, ten buddy changes in a row produce one view Refresh.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new BuddyUpdateDelegate(UpdateBuddyList));
        }

        private void PlayerInfoControl_Loaded(object sender, RoutedEventArgs e)
        {
            // ProfileInfo.Person ignores the same person, so this does nothing when
            // OnProfileIDChanged already set it. After an Unloaded it hooks the person again.
            _profileInfo.Person = ApplicationState.Instance.PeopleManager.GetPerson(ProfileID);
        }

        void PlayerInfoControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Clearing Person detaches ProfileInfo's handlers and empties its games and buddies
            // while the control is off screen.
            _profileInfo.Person = null;
        }

        private delegate void BuddyUpdateDelegate();
        private void UpdateBuddyList()
        {
            // Cleared first, so a change that arrives during or after this refresh queues another
            // one.
            _refreshBuddyList = false;

            // If the resource or its view is absent, the refresh does nothing.
            if (ResourcePanel.Resources["sortedBuddyList"] != null)
            {
                ListCollectionView view = (ListCollectionView)((CollectionViewSource)ResourcePanel.Resources["sortedBuddyList"]).View;
                if (view != null)
                    view.Refresh();
            }

        }
        
        void ShareButton_Click(object sender, RoutedEventArgs e)
        {
            // Publishes the buddy list by adding its bit to the public mask and marks games as
            // shared in the profile options. It then calls Think and reloads the profile from the
            // server, and finally notifies ShowGames by name.
            Profile profile = ApplicationState.Instance.Connection.ConnectedProfile;
            GPPublicMask mask = profile.PublicMask;
            mask |= GPPublicMask.buddyList;
            profile.Connection.SetInfoMask(mask);
            ApplicationState.Instance.ProfileOptions.SharedDataItems |= MetaData.DataItems.Games;
            profile.Connection.Think();

            profile.UpdateFromServer();

            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs("ShowGames"));
        }

        void ProfileGameStats_Click(object sender, RoutedEventArgs e)
        {
            // get the service for this player (should be target of button click)
            FrameworkContentElement fwcElem = sender as FrameworkContentElement;
            // Only a content element, such as a Hyperlink in a template, whose DataContext is a
            // ServiceItem with a Service opens stats. Any other sender is ignored.
            if (fwcElem == null)
                return;

            ServiceItem sItem = fwcElem.DataContext as ServiceItem;
            if (sItem == null || sItem.Service == null)
                return;

            HomeWindow.ShowProfileGameStats(sItem.Service.ID, ProfileID);
        }
    }
}
