/*
 * Shows information about one Service on a page: its genre, a set of search links, server and
 * player counts, its digital library item and its profile options. Setting the Service dependency
 * property is the entry point. handleServiceChanged fills the plain notifying properties, looks up
 * the library item and options, and starts fetching server data. If the server manager's data for
 * the service is not ready, the page waits for FileChanged after calling Join. Once the data is
 * ready, QueryServers starts a query, and serverQuery_Update writes the counts when it ends.
 * Loaded and Unloaded attach and detach the library, account link and service handlers in pairs.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Interop;
using System.ComponentModel;
using BelbeTia.Services;
using Comrade.DigitalLibrary;
using BelbeTia.Servers;
using BelbeTia.Core;
using System.Globalization;

namespace Comrade.UI.WPF.Controls
{
	public partial class GameInfoControl : Page, INotifyPropertyChanged
	{
		#region DependencyProperties

		/// <summary>
		/// Has no change callback. It is kept current by handleServiceChanged,
		/// Service_PropertyChanged and Items_CollectionChanged.
		/// </summary>
		public static readonly DependencyProperty DigitalItemProperty =
			DependencyProperty.Register("DigitalItem",
				typeof(DigitalItem), typeof(GameInfoControl),
				new FrameworkPropertyMetadata(null));

		public DigitalItem DigitalItem
		{
			get { return (DigitalItem)GetValue(DigitalItemProperty); }
			set { SetValue(DigitalItemProperty, value); }
		}

		/// <summary>
		/// Filled from the application's profile options for the current service, and set to null
		/// when Service becomes null.
		/// </summary>
		public static readonly DependencyProperty ProfileServiceOptionsProperty =
			DependencyProperty.Register("ProfileServiceOptions",
				typeof(ProfileServiceOptions), typeof(GameInfoControl),
				new FrameworkPropertyMetadata(null));

		public ProfileServiceOptions ProfileServiceOptions
		{
			get { return (ProfileServiceOptions)GetValue(ProfileServiceOptionsProperty); }
			set { SetValue(ProfileServiceOptionsProperty, value); }
		}

		#endregion DependencyProperties

		#region private member variables
		/// <summary>
		/// The latest query is kept so its Update handler can be detached before it is replaced,
		/// when it ends and on Unloaded.
		/// </summary>
		private QueryResult _serverQuery;
		#endregion

		#region Genre
		private string _genre;
		public string Genre
		{
			get { return _genre; }
			set
			{
				// Dots become spaces, so "Action.Shooter" is shown as "Action Shooter". A null or
				// empty value is stored unchanged.
				if (!string.IsNullOrEmpty(value))
					_genre = value.Replace(".", " ");
				else
					_genre = value;

				OnUpdated("Genre");
			}
		}
		#endregion Genre

		#region ServerCount
		private string _serverCount;
		public string ServerCount
		{
			get { return _serverCount; }
			set
			{
				_serverCount = value;
				OnUpdated("ServerCount");
			}
		}
		#endregion ServerCount

		#region PlayerCount
		private string _playerCount;
		public string PlayerCount
		{
			get { return _playerCount; }
			set
			{
				_playerCount = value;
				OnUpdated("PlayerCount");
			}
		}
		#endregion PlayerCount

		#region InfoURL
		private string _infoURL;
		public string InfoURL
		{
			get { return _infoURL; }
			set
			{
				// A null or empty value is replaced by a product search link built from the
				// current Service's escaped CommonName. This relies on Service already being set,
				// which holds when handleServiceChanged calls it.
				if (string.IsNullOrEmpty(value))
					_infoURL = string.Format("http://search.belbetia.com/products?query={0}", Uri.EscapeDataString(Service.CommonName));
				else
					_infoURL = value;
				OnUpdated("InfoURL");
			}
		}
		#endregion InfoURL

		#region PlanetURL
		private string _planetURL;
		public string PlanetURL
		{
			get { return _planetURL; }
			set
			{
				_planetURL = value;
				OnUpdated("PlanetURL");
			}
		}
		#endregion PlanetURL

		#region FilePlanetURL
		private string _filePlanetURL;
		public string FilePlanetURL
		{
			get { return _filePlanetURL; }
			set
			{
				_filePlanetURL = value;
				OnUpdated("FilePlanetURL");
			}
		}
		#endregion FilePlanetURL

		#region IGNCheatsURL
		private string _ignCheatsURL;
		public string IGNCheatsURL
		{
			get { return _ignCheatsURL; }
			set
			{
				_ignCheatsURL = value;
				OnUpdated("IGNCheatsURL");
			}
		}
		#endregion IGNCheatsURL

		#region IGNGuidesURL
		private string _ignGuidesURL;
		public string IGNGuidesURL
		{
			get { return _ignGuidesURL; }
			set
			{
				_ignGuidesURL = value;
				OnUpdated("IGNGuidesURL");
			}
		}
		#endregion IGNGuidesURL

		#region IGNReviewsURL
		private string _ignReviewsURL;
		public string IGNReviewsURL
		{
			get { return _ignReviewsURL; }
			set
			{
				_ignReviewsURL = value;
				OnUpdated("IGNReviewsURL");
			}
		}
		#endregion IGNReviewsURL

		#region Service
		public static DependencyProperty ServiceProperty =
			DependencyProperty.Register("Service",
				typeof(Service), typeof(GameInfoControl),
				new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnServicePropertyChanged)));

		public Service Service
		{
			get { return (Service)GetValue(ServiceProperty); }
			set { SetValue(ServiceProperty, value); }
		}

		/// <summary>
		/// Every Service change, including a change to null, goes through handleServiceChanged.
		/// </summary>
		private static void OnServicePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// We're using dependency property change handler
			// instead of Binding.TargetUpdated because we might set
			// the source in a render thread, not the UI thread, and
			// it's impossible to raise TargetUpdated from there.
			GameInfoControl me = (GameInfoControl)d;
			me.handleServiceChanged(e);
		}

		/// <summary>
		/// Order matters here. The strings are filled and the server query is started first, then
		/// handlers move from the old service to the new one and the library item and options are
		/// looked up.
		/// </summary>
		private void handleServiceChanged(DependencyPropertyChangedEventArgs e)
		{
			Service newService = (Service)e.NewValue;
			if (newService != null)
			{
				// handle updates to various non-dp properties...
				this.Genre = newService.Genre;
				this.InfoURL = newService.InfoURL;
				// Uri.EscapeDataString keeps spaces and symbols in CommonName from breaking the
				// query string. For example, "Half Life" becomes "Half%20Life".
				this.FilePlanetURL = String.Format("http://www.fileplanet.com/search.aspx?q={0}", Uri.EscapeDataString(newService.CommonName));
				this.IGNCheatsURL = String.Format("http://search.ign.com/articles?genNav=true&typeName=33&query={0}&objtName=article", Uri.EscapeDataString(newService.CommonName));
				this.IGNGuidesURL = String.Format("http://search.ign.com/articles?genNav=true&typeName=29&query={0}&objtName=article", Uri.EscapeDataString(newService.CommonName));
				this.IGNReviewsURL = String.Format("http://search.ign.com/articles?genNav=true&typeName=7&query={0}&objtName=article", Uri.EscapeDataString(newService.CommonName));

				// Only a GameService carries PlanetURL. For any other service the property is left
				// unchanged.
				if (newService is GameService)
					this.PlanetURL = ((GameService)newService).PlanetURL;

				// query the game server browser
				GetGameServerData();
			}

			// don't listen to old service anymore, nor wait for its data
			if (e.OldValue != null)
			{
				((Service)e.OldValue).PropertyChanged -= new PropertyChangedEventHandler(Service_PropertyChanged);
				((Service)e.OldValue).FileChanged -= Service_FileChanged;
			}

			// listen for updates of the new service
			if (newService != null)
			{
				// Unhooked from the old service above and in Unloaded (Loaded hooks it again);
				// hooking here on each change keeps exactly one subscription per current service.
				newService.PropertyChanged += new PropertyChangedEventHandler(Service_PropertyChanged);

				// see if we can find this service in the digital library manager
				DigitalItem = newService.Installed ? App.State.DigitalLibraryManager.Find(newService) : null;

				// find profile service options for this service
				ProfileServiceOptions = ApplicationState.Instance.ProfileOptions.ServiceOptions.Find(newService);
			}
			else
			{
				// With no service there is nothing to look up, so both bound properties are
				// cleared.
				DigitalItem = null;
				ProfileServiceOptions = null;
			}
		}

		private void Service_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only a change to Installed is acted on. The item is looked up in the library when
			// the service is installed and set to null otherwise.
			if (e.PropertyName == "Installed")
				DigitalItem = Service.Installed ? App.State.DigitalLibraryManager.Find(Service) : null;
		}
		#endregion Service

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Bindings to Genre, ServerCount and the other plain properties depend on these name
		/// strings matching the property names exactly.
		/// </summary>
		private void OnUpdated(string property)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(property));
		}

		#endregion INotifyPropertyChanged Members

		#region constructor
		public GameInfoControl()
		{
			InitializeComponent();

			// Every subscription made in Loaded is removed in Unloaded, so the page can be
			// unloaded and loaded again without handlers piling up.
			this.Loaded += new RoutedEventHandler(GameInfoControl_Loaded);
			this.Unloaded += new RoutedEventHandler(GameInfoControl_Unloaded);

			// set current links status text
			setLinkStatusText();
		}

		void GameInfoControl_Loaded(object sender, RoutedEventArgs e)
		{
			// Any add or remove in the library triggers a new lookup for the current service
			// through Items_CollectionChanged.
			App.State.DigitalLibraryManager.Items.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(Items_CollectionChanged);
			accountLinkControl.LinkStatusChanged += new EventHandler(accountLinkControl_LinkStatusChanged);

			// listen to the service again after an Unloaded; the first load finds it hooked already
			if (Service != null)
			{
				// Removing the handler first leaves exactly one subscription whether or not
				// handleServiceChanged already added it. Removing a handler that is not attached
				// does nothing.
				Service.PropertyChanged -= Service_PropertyChanged;
				Service.PropertyChanged += Service_PropertyChanged;
			}

			// refresh statuses that may have changed
			setLinkStatusText();
		}

		void Items_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// Unlike Service_PropertyChanged, this lookup runs without checking Installed.
			DigitalItem = App.State.DigitalLibraryManager.Find(Service);
		}

		void GameInfoControl_Unloaded(object sender, RoutedEventArgs e)
		{
			App.State.DigitalLibraryManager.Items.CollectionChanged -= Items_CollectionChanged;
			accountLinkControl.LinkStatusChanged -= accountLinkControl_LinkStatusChanged;

			// stop server query
			if (_serverQuery != null)
				_serverQuery.Update -= new ServerQueryEventHandler(serverQuery_Update);

			// FileChanged is detached here as well, but Loaded re-attaches only PropertyChanged.
			if (Service != null)
			{
				Service.FileChanged -= Service_FileChanged;
				Service.PropertyChanged -= Service_PropertyChanged;
			}
		}

		void accountLinkControl_LinkStatusChanged(object sender, EventArgs e)
		{
			setLinkStatusText();
		}

		void setLinkStatusText()
		{
			// set current links status text
			string str = "No account linked";
			// Linked and GameID_Multiple_Results have their own text. Any other status keeps the
			// default "No account linked".
			switch(accountLinkControl.LinkStatus)
			{
			case AccountLinkManager.LinkStatus.Linked:
				str = "Linked";
				break;
			case AccountLinkManager.LinkStatus.GameID_Multiple_Results:
				str = "Please verify account information";
				break;
			}
			
			// The text is wrapped in angle brackets, so a linked account shows "<Linked>".
			accountLinkStatusText.Text = String.Format("<{0}>", str);
		}

		#endregion

		#region Get Game server data
		public void GetGameServerData()
		{
			// This reads Service directly. It is only called from handleServiceChanged with a
			// non-null new service.
			if (ApplicationState.Instance.ServerManager.ServiceDataReady(Service))
				QueryServers();
			else
			{
				// wait for service to call back
				Service.FileChanged += new ServiceFileChangedEventHandler(Service_FileChanged);
				// The handler is attached before Join so that a FileChanged raised as a result of
				// Join is not missed.
				Service.Join();
			}
		}

		void Service_FileChanged(object sender, ServiceFileChangedEventArgs e)
		{
			// This can fire several times. The handler detaches itself at the first file change
			// where the data is ready, so QueryServers runs once per wait.
			if (ApplicationState.Instance.ServerManager.ServiceDataReady(Service))
			{
				Service.FileChanged -= Service_FileChanged;
				QueryServers();
			}
		}
		#endregion

		#region Get server query
		void QueryServers()
		{
			// When the game cannot be queried, nothing runs and the counts keep their earlier
			// values.
			if (!ApplicationState.Instance.CanQueryGame(Service))
				return;

			// The query asks for one rule only, an integer "numplayers".
			ArrayList descriptions = new ArrayList();
			// we just need this to distinguish empty from nonempty servers in the stats
			descriptions.Add(new RuleDescription("numplayers", typeof(int)));
			// stop listening to the previous service's query
			if (_serverQuery != null)
				_serverQuery.Update -= new ServerQueryEventHandler(serverQuery_Update);
			_serverQuery = ApplicationState.Instance.ServerManager.ServerQuery(Service, descriptions, null, null, null, true);
			// Each new query gets its own Update handler, which serverQuery_Update removes when
			// the query ends.
			_serverQuery.Update += new ServerQueryEventHandler(serverQuery_Update);
		}

		void serverQuery_Update(object sender, QueryState oldState, int percentDone)
		{
			// Updates arrive as the query progresses. Only the EndingQuery state is acted on, and
			// earlier updates are ignored.
			if (_serverQuery.State == QueryState.EndingQuery)
			{
				_serverQuery.Update -= new ServerQueryEventHandler(serverQuery_Update);

				// A fixed en-US format with user overrides off, used with "N" and zero decimal
				// digits, gives comma grouping on every machine. For example, 12345 becomes
				// "12,345".
				NumberFormatInfo desiredFormat = new CultureInfo("en-US", false).NumberFormat;
				desiredFormat.NumberDecimalDigits = 0;
				this.ServerCount = _serverQuery.ServerCount.ToString("N", desiredFormat);
				this.PlayerCount = _serverQuery.ServerPlayerCount.ToString("N", desiredFormat);
			}
		}
		#endregion

		void AccountLink_Click(object sender, RoutedEventArgs e)
		{
			// Opens the account link form for the current Service.
			ApplicationState.Instance.ShowAccountLinkForm(Service);
		}

	}

}
