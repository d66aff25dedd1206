/*
 * Shows one skinned window per service, with the service kept in a dependency property so the
 * window's bindings can read it. The static Show first scans the application's open windows and
 * brings forward one already showing the same service; only if none matches does it create, fill
 * and show a new window. The info button hands the window's service to
 * ApplicationState.GetGameInfo.
 */
using System.Windows;
using System.Windows.Controls;
using BelbeTia.Controls.WPF;
using BelbeTia.Core;
using BelbeTia.Services;

namespace Comrade.UI.WPF
{
	/// <summary>
	///     Interaction logic for ServiceNotInstalledWindow.xaml
	/// </summary>
	public partial class ServiceNotInstalledWindow : SkinnedWindow
	{
		// Service being referenced by the window.
		public static readonly DependencyProperty ServiceProperty = DependencyProperty.Register("Service",
		                                                                                        typeof (Service),
		                                                                                        typeof (
		                                                                                        	ServiceNotInstalledWindow
			                                                                                        ),
		                                                                                        new
		                                                                                        	FrameworkPropertyMetadata
		                                                                                        	(
		                                                                                        	null));

		/*
		 * Service property.
		 */

		public Service Service
		{
			// Reads the dependency property, whose metadata default is null until a value is set.
			get { return (Service) GetValue(ServiceProperty); }
			set { SetValue(ServiceProperty, value); }
		}

		/*
		 * Static method to show the window.
		 */

		public static void Show(Service service)
		{
			// Look for existing windows that match this criteria.
			foreach (var window in Application.Current.Windows)
			{
				var notInstalledWindow = window as ServiceNotInstalledWindow;
				if (notInstalledWindow != null)
				{
					// Unless Service defines its own == operator, this compares references, so
					// only the same service object counts as a match.
					if (notInstalledWindow.Service == service)
					{
						notInstalledWindow.Activate();
						// Returning here stops the scan, so a match is activated without a second
						// window being opened.
						return;
					}
				}
			}

			// Open a new window.
			var newWindow = new ServiceNotInstalledWindow();
			// The service is set before Show, so the window already holds it when it first
			// appears.
			newWindow.Service = service;
			newWindow.Show();
		}

		/*
		 * Constructor.
		 */

		public ServiceNotInstalledWindow()
		{
			InitializeComponent();
		}

		/*
		 * Click handlers for various form objects.
		 */

		private void info_Click(object sender, RoutedEventArgs e)
		{
			// A window made with the constructor and never given a service passes null here.
			ApplicationState.GetGameInfo(Service);
		}
	}
}
