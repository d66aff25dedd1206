using System;
using System.Windows;
using System.Windows.Controls;
using Comrade.SmartMatch;
using BelbeTia.Controls.WPF;
using BelbeTia.Core;
using BelbeTia.Core.Diagnostics;

namespace Comrade.UI.WPF.SmartMatch
{
	/// <summary>
	///     Interaction logic for ServerDataControl.xaml
	/// </summary>
	public partial class ServerDataControl : UserControl
	{
		/// <summary>
		/// Set on every DataContext change, becomes null when the new context is not a ServerInfo;
		/// every click handler checks it first.
		/// </summary>
		private ServerInfo serverInfo;

		/*
		 * The constructor.
		 */

		public ServerDataControl()
		{
			// Initialize.
			InitializeComponent();

			// Hook up the datacontext changed event.
			DataContextChanged += ServerDataControl_DataContextChanged;
		}

		/*
		 * DataContext changed event.
		 */

		private void ServerDataControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			// Extract as our ServerInfo.
			serverInfo = DataContext as ServerInfo;
			// A context that is null or not a ServerInfo leaves the field null, which turns each
			// action into a no-op.
			if (serverInfo == null)
			{
				return;
			}

			// Make sure the server is queried.
			serverInfo.Query(false);
		}

		/*
		 * Favorite manipulation methods.
		 */

		private void favorite_Click(object sender, EventArgs e)
		{
			// Make sure we have server info.
			if (serverInfo == null)
			{
				return;
			}

			// Grab the profile favorites/
			var profile = ProfileServers.Get(serverInfo.Service);

			// Add/remove from favorites.
			if (serverInfo.IsFavorite)
			{
				// The choice of add or remove follows the state before the click, so the
				// OneWay-bound checkbox simply shows the new state once IsFavorite changes.
				profile.RemoveFavorite(serverInfo.JoinIPAndPort);
				// The reported count is read after the change, so it already includes this add or
				// removal.
				Metrics.TrackAction(null, "comrade://RemoveFavoriteServer", "ServiceID", serverInfo.Service.Scope,
				                    "FavoriteServerCount", profile.Favorites.Count.ToString());
			}
			else
			{
				profile.AddFavorite(serverInfo.Name, serverInfo.JoinIPAndPort);
				Metrics.TrackAction(null, "comrade://AddFavoriteServer", "ServiceID", serverInfo.Service.Scope,
				                    "FavoriteServerCount", profile.Favorites.Count.ToString());
			}

			// Save changes.
			profile.Save();
		}

		/*
		 * Redial event handler.
		 */

		private void redial_Click(object sender, EventArgs e)
		{
			// Make sure we have server info.
			if (serverInfo == null)
			{
				return;
			}

			// Add/remove from redial.
			if (App.State.ServerManager.Redial.Contains(serverInfo.ServerData))
			{
				// Redial is keyed by the ServerData object, the same value the button's converter
				// receives.
				App.State.ServerManager.Redial.Remove(serverInfo.ServerData);
			}
			else
			{
				App.State.ServerManager.Redial.Add(serverInfo.ServerData);
			}
		}

		/*
		 * Handler for the join button.
		 */

		private void join_Click(object sender, EventArgs e)
		{
			// Make sure we have server info.
			if (serverInfo == null)
			{
				return;
			}

			// Attempt to join the server.
			SmartMatchControl.JoinServer(serverInfo.Service, serverInfo.JoinIPAndPort);
		}

		/// <summary>
		/// Copies the join address, the same one Join and Favorite use.
		/// </summary>
		private void copyIPAndPort_Click(object sender, RoutedEventArgs e)
		{
			if (serverInfo == null)
			{
				return;
			}

			BelbeTia.Controls.WPF.Clipboard.SetText(serverInfo.JoinIPAndPort);
		}

		private void refresh_Click(object sender, RoutedEventArgs e)
		{
			if (serverInfo == null)
			{
				return;
			}

			// Passing true makes refresh query again, where a DataContext change passes false.
			serverInfo.Query(true);
		}
	}
}
