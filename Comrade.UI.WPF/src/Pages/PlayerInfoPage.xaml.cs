using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Comrade.UI.WPF.Pages
{
    /// <summary>
    /// Interaction logic for PlayerInfoPage.xaml
    /// </summary>
    public partial class PlayerInfoPage : Page
    {

        #region Public Methods
        /// <summary>
        /// Initializes a new instance of the PlayerInfoPage class.
        /// </summary>
        public PlayerInfoPage()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }
        #endregion

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            // NavigationService is only reachable once the page sits in a navigation host, so the
            // id is read on Loaded rather than in the constructor.
            control.ProfileID = GetProfileIdFromUri(NavigationService.CurrentSource);

        }

        /// <summary>
        /// Gets the profile id from the "id" parameter of the passed URI
        /// </summary>
        /// <param name="uri">The URI to get the profile id from</param>
        /// <returns>The profile id, or 0 if the parameter is missing or not a number.
        /// </returns>
        protected int GetProfileIdFromUri(Uri uri)
        {
            int ret = 0;
            // A missing query, a non-numeric or overflowing value, or any other failure all come
            // back as 0: "?id=42" gives 42, "?id=abc" gives 0.
            try
            {
                string idText = PageHelper.GetQueryValue(uri.OriginalString, "id");
                if (!String.IsNullOrEmpty(idText))
                    ret = int.Parse(idText);
            }
            catch
            {
                ret = 0;
            }
            return ret;
        }
    }
}
