/*
 * Binds this control to a game feed through an XmlDataProvider whose XPath picks out the RSS
 * channel items. When the control loads, it picks a feed URL by UI culture and sets it as the
 * provider's source. When it unloads, it clears the source and stops any retry timer. While
 * loaded, if the provider's data changes to null, a one-minute DispatcherTimer is started that
 * fires once and refreshes the provider. If the data is still null after that, the next change
 * event starts another timer. The handlers share the _loaded flag and the timer field.
 */
using System;
using System.Configuration;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using System.Globalization;

namespace Comrade.UI.WPF.Controls
{
    public partial class FindGamesControl : UserControl
    {
        public XmlDataProvider TALRILIXFeed
        {
            get { return _talrilixFeed; }
        }

        /// <summary>
        /// The feed's games, which the tab lists.
        /// </summary>
        public const string FeedItemsXPath = "/rss/channel/item";

        /// <summary>
        /// Both URLs are the same configured base with a different ch query parameter appended. If
        /// the setting is absent, only the suffix remains, and new Uri throws in OnLoaded.
        /// </summary>
        private readonly string 
            D2DFEED_URL = ConfigurationManager.AppSettings["FindGames.Feed"] + "&ch=103",
            UK_D2DFEED_URL = ConfigurationManager.AppSettings["FindGames.Feed"] + "&ch=109";

        private bool _loaded = false;
        private DispatcherTimer _talrilixFeedTimer = null;

        protected XmlDataProvider _talrilixFeed = new XmlDataProvider();

        public FindGamesControl()
        {
            // Setup the data provider.
            this.TALRILIXFeed.XPath = FeedItemsXPath;
            this.TALRILIXFeed.DataChanged += this.OnTALRILIXFeedChanged;
            this.InitializeComponent();
            this.Loaded += this.OnLoaded;
            this.Unloaded += this.OnUnloaded;
        }

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            this._loaded = true;

            if (CultureInfo.CurrentUICulture.Name == "en-GB")
                this.TALRILIXFeed.Source = new Uri(UK_D2DFEED_URL);
            else
                this.TALRILIXFeed.Source = new Uri(D2DFEED_URL);
        }

        void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // This is cleared before the source is reset, so any DataChanged arriving afterwards
            // returns early instead of starting a retry timer.
            this._loaded = false;
            this.TALRILIXFeed.Source = null;
            this.StopTALRILIXFeedTimer();
        }

        /// <summary>
        /// Does nothing when no timer is pending, so it can be called before any timer exists.
        /// </summary>
        private void StopTALRILIXFeedTimer()
        {
            if (this._talrilixFeedTimer != null)
            {
                this._talrilixFeedTimer.Stop();
                this._talrilixFeedTimer = null;
            }
        }

        void OnTALRILIXFeedChanged(object sender, EventArgs e)
        {
            // Only react while loaded.
            if (!this._loaded)
                return;

            if (this.TALRILIXFeed.Data == null)
            {
                // Stop any timer we have.
                this.StopTALRILIXFeedTimer();

                // Ok, the data has disappeared.  Restart the timer to retry the feed.
                this._talrilixFeedTimer = new DispatcherTimer();
                this._talrilixFeedTimer.Interval = TimeSpan.FromMinutes(1);
                // The timer stops itself before refreshing, so each timer triggers exactly one
                // refresh.
                this._talrilixFeedTimer.Tick += (s, args) =>
                {
                    this.StopTALRILIXFeedTimer();
                    this.TALRILIXFeed.Refresh();
                };
                this._talrilixFeedTimer.Start();
            }
        }
    }
}
