/*
 * Shows one profile's game statistics for one service. It reads "service" and "profile" from the
 * query string of the URI the page was navigated to, resolves the person and the service, and
 * points the loader at that service's player-stats URL. That URL gets a xaml format and version,
 * then the player ID, skin name and login ticket through ParameterString, then ApplicationState
 * redirection. Any exception on this path replaces the page content with an error message.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using BelbeTia.Core;
using BelbeTia.Services;
using BelbeTia.Controls.WPF;
using System.Collections.Specialized;

namespace Comrade.UI.WPF.Pages
{
	/// <summary>
	/// Interaction logic for ProfileGameStatsPage.xaml
	/// </summary>
	public partial class ProfileGameStatsPage : Page
	{
		public static readonly DependencyProperty ProfileIDProperty =
			DependencyProperty.Register("ProfileID", typeof(int), typeof(ProfileGameStatsPage), new FrameworkPropertyMetadata(0));

		/// <summary>
		/// Service and Person are read-only dependency properties: only this page sets them,
		/// through the private keys, while bindings read the public ServiceProperty and
		/// PersonProperty.
		/// </summary>
		private static readonly DependencyPropertyKey ServicePropertyKey =
		  DependencyProperty.RegisterReadOnly("Service", typeof(Service), typeof(ProfileGameStatsPage), new FrameworkPropertyMetadata((PropertyChangedCallback)null));
		public static readonly DependencyProperty ServiceProperty = ServicePropertyKey.DependencyProperty;

		private static readonly DependencyPropertyKey PersonPropertyKey =
		  DependencyProperty.RegisterReadOnly("Person", typeof(Person), typeof(ProfileGameStatsPage), new FrameworkPropertyMetadata((PropertyChangedCallback)null));
		public static readonly DependencyProperty PersonProperty = PersonPropertyKey.DependencyProperty;
		#region Properties
		public int ProfileID
		{
			get { return (int)GetValue(ProfileIDProperty); }
			set { SetValue(ProfileIDProperty, value); }
		}

		public Service Service
		{
			get { return (Service)GetValue(ServiceProperty); }
			private set { SetValue(ServicePropertyKey, value); }
		}

		public Person Person
		{
			get { return (Person)GetValue(PersonProperty); }
			private set { SetValue(PersonPropertyKey, value); }
		}

		#endregion

		public ProfileGameStatsPage()
		{
			InitializeComponent();

			Loaded += new RoutedEventHandler(OnLoaded);
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			try
			{
				// Grab our query parameters
				NameValueCollection queries = PageHelper.ParseQueryString(this.NavigationService.CurrentSource.OriginalString);

				// int.Parse throws if a key is missing or not an integer, and the catch below then
				// shows the error text.
				int serviceID = int.Parse(queries.Get("service"));
				int profileID = int.Parse(queries.Get("profile"));

				this.ProfileID = profileID;
				// Person is set before the service check, so it is filled even when the service ID
				// is unknown.
				this.Person = ApplicationState.Instance.PeopleManager.GetPerson(ProfileID);

				Service service = ApplicationState.Instance.ServiceManager.GetFromID(serviceID);
				this.Service = service;

				// An unknown service ID empties the loader and returns, rather than showing the
				// error text.
				if (service == null)
				{
					this.loader.Source = null;
					return;
				}

				string url = service.PlayerStatsURL;

				if (String.IsNullOrEmpty(url))
					throw new ApplicationException("No player stats url for service");

				// For example, a stats URL "…?id=7" becomes "…?id=7&format=xaml&version=" followed
				// by the version ID.
				url += "&format=xaml&version=";
				url += Versioning.VER_UNIQUEID;

				ParameterString ps = new ParameterString();
				ps.SetParam("PLAYERID", profileID.ToString());

				ps.SetParam("SKINNAME", Skinning.CurrentName);
				ps.SetParam("LOGINTICKET",
					 ApplicationState.Instance.Connection.GetLoginTicket());
				url = ps.Execute(url);

				url = ApplicationState.RedirectUrl(url);

				this.loader.Source = new Uri(url, UriKind.Absolute);

			}
			catch
			{
				// The whole page content is replaced, not just the loader.
				this.Content = new TextBlock(new Run("Unable to load game stats"));
			}
		}
	}
}
