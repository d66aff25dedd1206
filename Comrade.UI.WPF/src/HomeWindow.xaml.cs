using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Navigation;
using BelbeTia.Core.Reactions;
using BelbeTia.Services;
using BelbeTia.Controls.WPF;
using System.Windows.Threading;
using Comrade.UI.WPF.Pages;
using System.Windows.Controls.Primitives;
using System.Text.RegularExpressions;
using System.Web;
using BelbeTia.Core.Diagnostics;
using System.Windows.Media.Effects;
using Comrade.ProfileOptionsEnums;
using BelbeTia.Downloader;

namespace Comrade.UI.WPF
{
    /// <summary>
    /// Interaction logic for HomeWindow.xaml
    /// </summary>
    public partial class HomeWindow : SkinnedWindow
    {
        /// <summary>
        /// Holds the single open window; the constructor sets it and OnClosed clears it, so the
        /// next Instance access builds a fresh window.
        /// </summary>
        static HomeWindow instance = null;

        /// <summary>
        /// Instance of window. A reference to the window is cached in a static field.
        /// </summary>
        public static HomeWindow Instance
        {
            get
            {
                // Reading Instance creates and shows the window when none is open, so every static
                // Show* or Navigate call can open it as a side effect.
                if (instance == null)
                {
                    // A new window starts with no remembered profile, so ShowProfile(-1) falls
                    // back to the connected user's own profile.
                    lastProfileId = -1;
                    instance = new HomeWindow();
                    instance.Show();
                }
                return instance;
            }
        }

        public static void BringToFront()
        {
            // Unlike Instance, this never creates a window; with none open it does nothing.
            if (instance == null)
                return;

            instance.RestoreAndActivate();

        }

        /// <summary>
        /// Nullable bool whose default is false; it follows the shown page's IsMe through a binding
        /// that is replaced on each navigation.
        /// </summary>
        public static readonly DependencyProperty EditEnabledProperty =
            DependencyProperty.Register("EditEnabled", typeof(bool?), typeof(HomeWindow), new FrameworkPropertyMetadata(false));

        public bool? EditEnabled
        {
            get { return (bool?)GetValue(EditEnabledProperty); }
            set { SetValue(EditEnabledProperty, value); }
        }

        private Binding _editEnabledBinding = null;

        public HomeWindow()
        {

            this.InitializeComponent();

            // Also set here so a window built directly, not through Instance, becomes the cached
            // one.
            instance = this;

            this.Loaded += new RoutedEventHandler(HomeWindow_Loaded);

            // The tabs follow HomeWindowTab's order, so the saved tab selects by its number and
            // each Show* call that sets it brings its tab forward.
            if (App.State.ProfileOptions != null)
            {
                tabcontrol.SelectedIndex = (int)App.State.ProfileOptions.HomeWindowTab;
                App.State.ProfileOptions.PropertyChanged += ProfileOptions_PropertyChanged;
            }
        }

        void ProfileOptions_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "HomeWindowTab")
                tabcontrol.SelectedIndex = (int)App.State.ProfileOptions.HomeWindowTab;
        }

        void HomeWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Detaches itself so the setup below runs only on the first load.
            this.Loaded -= new RoutedEventHandler(HomeWindow_Loaded);

            this.EscapeToClose = true;
        }       

        #region Routed Event Handlers

        private void CanExecuteCloseCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }


        private void ExecutedCloseCommand(object sender, ExecutedRoutedEventArgs e)
        {
            this.Close();
        }

        #endregion


        private void OnFrameNavigated(object sender, NavigationEventArgs e)
        {

            // hook the data context update for when we change pages so we can control the edit mode
            if (e.Content is PlayerInfoPage)
            {
                // The binding source is the page's control, so EditEnabled follows IsMe on the
                // profile currently shown.
                _editEnabledBinding = new Binding("IsMe");
                _editEnabledBinding.Source = (e.Content as PlayerInfoPage).control;

                this.SetBinding(HomeWindow.EditEnabledProperty, _editEnabledBinding);
            }

            // track page view in app insights
            Metrics.TrackPage(e.Content.ToString());
        }

        /// <summary>
        /// Navigate the main frame to a new page.
        /// </summary>
        /// <param name="page"></param>
        public static void Navigate(object page)
        {
            // Sets the tab first so the frame's tab is selected before the page changes; the same
            // order is used in the Uri overload.
            Instance.RestoreAndActivate();

            // force to correct tab
            App.State.ProfileOptions.HomeWindowTab = HomeWindowTab.Profiles;

            Instance.frame.Navigate(page);
        }

        public static void Navigate(Uri uri)
        {
            Navigate(uri, null);
        }

        public static void Navigate(Uri uri, object data)
        {
            Instance.RestoreAndActivate();

            // force to correct tab
            App.State.ProfileOptions.HomeWindowTab = HomeWindowTab.Profiles;

            Instance.frame.Navigate(uri, data);
        }

        public static void ShowWindow()
        {
            // Only when downloads are pending and no file is selected yet: pick an active item,
            // preferring the first active game over the first active non-game.
            if (BelbeTia.Downloader.Queue.WorkToBeDone && UIEvents.SelectedFileID == 0)
            {
                DigitalLibrary.DigitalItem activeItem = null;
                foreach (DigitalLibrary.DigitalItem item in ApplicationState.Instance.DigitalLibraryManager.Items)
                {
                    if (item.IsActive)
                    {
                        if (activeItem == null)
                            activeItem = item;

                        if (item.IsGame)
                        {
                            activeItem = item;
                            break;
                        }
                    }
                }

                // An item without a Record leaves the selection and tab unchanged.
                if (activeItem != null && activeItem.Record != null)
                {
                    UIEvents.SelectedFileID = activeItem.Record.FileID;

                    if (activeItem.IsGame)
                        ApplicationState.Instance.ProfileOptions.HomeWindowTab = HomeWindowTab.MyGames;
                    else
                        ApplicationState.Instance.ProfileOptions.HomeWindowTab = HomeWindowTab.MyFiles;
                }
            }

            // Reading Instance opens the window when none exists.
            instance = Instance;
        }

        public static void ShowDownloads()
        {
            Instance.RestoreAndActivate();

            DigitalLibrary.DigitalItem item = App.State.DigitalLibraryManager.Find(UIEvents.SelectedFileID);
            // With no matching item the window is still activated but the tab is left as it was.
            if (item == null)
                return;

            ApplicationState.Instance.ProfileOptions.HomeWindowTab = item.IsGame ? HomeWindowTab.MyGames : HomeWindowTab.MyFiles;
        }

        public static void ShowFiles()
        {
            Instance.RestoreAndActivate();
            ApplicationState.Instance.ProfileOptions.HomeWindowTab = HomeWindowTab.MyFiles;
        }

        public static void ShowGames(string name)
        {
            Instance.RestoreAndActivate();

            if (!string.IsNullOrEmpty(name))
                Metrics.TrackAction(null, "comrade://ShowMyGames", "UI", name);

            ApplicationState.Instance.ProfileOptions.HomeWindowTab = HomeWindowTab.MyGames;
        }

        //used to store the last we requested
        static int lastProfileId = -1;

        public static void ShowProfile(int profileID)
        {
            // Without a connected profile nothing is shown and lastProfileId is not changed.
            if (ApplicationState.Instance.Connection == null || ApplicationState.Instance.Connection.ConnectedProfile == null)
                return;

            // -1 means "show the last requested profile again"; any other id replaces the
            // remembered one. For example, ShowProfile(42) then ShowProfile(-1) both show id 42.
            if (profileID != -1)
                lastProfileId = profileID;

            // The first request with -1 falls back to the connected user's own profile id.
            if (lastProfileId == -1)
                lastProfileId = ApplicationState.Instance.Connection.ConnectedProfile.ID;

            var uri = new Uri("Pages/PlayerInfoPage.xaml?id=" + lastProfileId.ToString(), UriKind.Relative);
            Navigate(uri);
        }

        public static void ShowFindGames()
        {
            Instance.RestoreAndActivate();

            App.State.ProfileOptions.HomeWindowTab = HomeWindowTab.TALRILIXStore;
        }

        public static void ShowFindBuddy()
        {
            FindComradeWindow.Instance.Show();
        }

        public static void ShowProfileGameStats(int serviceId, int profileId)
        {
            string url = string.Format("Pages/ProfileGameStatsPage.xaml?service={0}&profile={1}", serviceId.ToString(), profileId.ToString());
            Navigate(new Uri(url, UriKind.Relative));
        }

        /// <summary>
        /// A Service gives its own ID, a ServiceItem its Service's ID, and anything else, or a
        /// ServiceItem with no Service, gives 0.
        /// </summary>
        private static int GetServiceId(object context)
        {
            int serviceId = 0;
            if (context is Service)
                serviceId = ((Service)context).ID;
            else if (context is ServiceItem)
                serviceId = ((ServiceItem)context).Service == null ? 0 : ((ServiceItem)context).Service.ID;

            return serviceId;
        }

        #region Smart Match
        /// <summary>
        /// 
        /// Ensures the current home window is active, brought to top, and taken out of iconic mode 
        /// and displays smart match listing games.
        /// 
        /// </summary>
        public static void ShowSmartMatch()
        {
            Instance.RestoreAndActivate();
            App.State.ProfileOptions.HomeWindowTab = HomeWindowTab.SmartMatch;
        }

        /// <summary>
        /// 
        /// Shows list of games in smart match for querying.
        /// 
        /// </summary>
        /// <param name="service"></param>
        public static void ShowSmartMatch(Service service)
        {
            App.State.ProfileOptions.LastSmartMatchServiceID = service.ID;
            ShowSmartMatch();
        }

        /// <summary>
        /// <para>Ensures SM is displayed and set to display favorites.</para>
        /// </summary>
        /// <param name="service"></param>
        public static void ShowSmartMatchFavorites(Service service)
        {
            App.State.ProfileOptions.LastSmartMatchTab = Comrade.SmartMatch.SmartMatchTab.Favorites;
            App.State.ProfileOptions.LastSmartMatchServiceID = service.ID;
            ShowSmartMatch();
        }

        /// <summary>
        /// <para>Ensures SM is displayed and set to display recents.</para>
        /// </summary>
        /// <param name="service"></param>
        public static void ShowSmartMatchRecents(Service service)
        {
            App.State.ProfileOptions.LastSmartMatchTab = Comrade.SmartMatch.SmartMatchTab.Recents;
            App.State.ProfileOptions.LastSmartMatchServiceID = service.ID;
            ShowSmartMatch();
        }

        /// <summary>
        /// <para>Ensures SM is displayed, and set to max to by default and query the specified server.</para>
        /// </summary>
        /// <param name="service"></param>
        /// <param name="serverAndPort">IP:Port of server to be queried.</param>
        public static void ShowSmartMatchServer(Service service, string serverAndPort)
        {
            // An empty address does nothing: neither the tab nor the window changes.
            if (string.IsNullOrEmpty(serverAndPort))
                return;

            // The tab is set before ShowSmartMatch so the page opens on the server view; the
            // server is queried after the page is shown.
            App.State.ProfileOptions.LastSmartMatchTab = Comrade.SmartMatch.SmartMatchTab.Buddies;
            
            ShowSmartMatch(service);
            SmartMatch.SmartMatchControl.ShowServer(serverAndPort);
        }
        #endregion
        public static void ShowGameInfoControl(Service service)
        {
            HomeWindow.Navigate(new Controls.GameInfoControl { Service = service, ProfileServiceOptions = ApplicationState.Instance.ProfileOptions.ServiceOptions[service] });
        }

        #region Event Handlers

        /// <summary>
        /// The SmartMatch page is asked first: it keeps its settings, and stays open while redials
        /// run unless the user stops them.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = !smartMatchPage.control.QueryClose();
            base.OnClosing(e);
        }

        /// <summary>
        /// 
        /// Override the onclosed event handler
        /// 
        /// </summary>
        /// <param name="e">a standard eventargs object</param>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            if (App.State.ProfileOptions != null)
                App.State.ProfileOptions.PropertyChanged -= ProfileOptions_PropertyChanged;
            // Clearing the cache lets the next Instance access create a new window instead of
            // reusing a closed one.
            instance = null;
        }
        #endregion

        #region event handlers

        /// <summary>
        /// 
        /// Handles the "click" event of the "D2Dstore" control, shows the find games tab.
        /// 
        /// </summary>
        /// <param name="sender">a standard sender object</param>
        /// <param name="e">a standard eventargs object</param>
        private void TALRILIXStore_Click(object sender, RoutedEventArgs e)
        {
            HomeWindow.ShowFindGames();
        }
        #endregion

        private void frame_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // Clears edit mode before each page change; OnFrameNavigated binds it again only for a
            // PlayerInfoPage.
            EditEnabled = false;
            _editEnabledBinding = null;
        }

        /// <summary>
        /// Updates the title for the window when the tab changes.
        /// </summary>
        private void tab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TabControl tabControl = sender as TabControl;
            if (tabControl == null)
                return;

            TabItem tabItem = tabcontrol.SelectedItem as TabItem;
            if (tabItem == null || e.OriginalSource != tabcontrol)
                return;

            if (App.State.ProfileOptions != null)
                App.State.ProfileOptions.HomeWindowTab = (HomeWindowTab)tabcontrol.SelectedIndex;

            // The title changes only while a profile is connected; otherwise it stays as it was.
            if (ApplicationState.Instance.Connection != null && ApplicationState.Instance.Connection.ConnectedProfile != null)
                this.Title = string.Format("BelbeTia Comrade - {0}", tabItem.Header.ToString());
        }

        /// <summary>
        /// load the user profile page if we haven't gone anywhere
        /// </summary>
        private void frame_Loaded(object sender, RoutedEventArgs e)
        {
            if (App.State.ProfileOptions != null)
            {
                // Opens the user's profile only when the profile tab is the saved tab and the
                // frame has shown nothing yet, so an earlier Navigate call is kept.
                if (App.State.ProfileOptions.HomeWindowTab == HomeWindowTab.Profiles
                    && !frame.HasContent)
                {
                    HomeWindow.ShowProfile(-1);
                }
            }
        }	
    }

    [ValueConversion(typeof(string), typeof(string))]
    public class HomeWindowTitleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string title = value as string;
            // An empty or non-string value gives just "BelbeTia Comrade"; "Games" gives "BelbeTia
            // Comrade - Games".
            return "BelbeTia Comrade" + (String.IsNullOrEmpty(title) ? String.Empty : " - " + title);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }

    [ValueConversion(typeof(int), typeof(string))]
    public class HomeWindowProfileConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is int)
            {
                // Any non-int value, including null, gives an empty string.
                return String.Format("Welcome {0}", (int)value);
            }
            else
                return String.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
