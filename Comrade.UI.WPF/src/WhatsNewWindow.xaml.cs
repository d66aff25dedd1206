/*
 * A single window that pages through the shared What's New feed, showing each item's remote
 * template bound to that item's node in the feed's XML document. Show reuses a loaded instance or
 * creates one, starting it minimized and flashing when the feed is set to show new items only. The
 * window listens to feed property changes to refresh the paging controls, binding and template,
 * and to the loader's State to update the status text. On closing the feed is saved; on close the
 * listeners are removed and the instance cleared.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using BelbeTia.Core.Diagnostics;
using BelbeTia.Controls.WPF;

namespace Comrade.UI.WPF
{
	public partial class WhatsNewWindow : SkinnedWindow
	{
		private Comrade.WhatsNew.Feed _feed = null;
		private XmlDataProvider _data = null;

		#region Construction and destruction
		/// <summary>
		/// An instance that is not loaded is replaced by a new window. A loaded one is restored if
		/// minimized and brought to the front.
		/// </summary>
		static internal void Show()
		{
			if( _instance == null || ! _instance.IsLoaded )
			{
				_instance = new WhatsNewWindow();

				if( ApplicationState.Instance.WhatsNewFeed.ShowNewOnly )
					_instance.WindowState = WindowState.Minimized;
				_instance.Show();
			}
			else
			{
				if( _instance.WindowState == WindowState.Minimized )
					_instance.WindowState = WindowState.Normal;

				_instance.Activate();
			}
		}

		protected WhatsNewWindow()
		{
			InitializeComponent();

			_feed = ApplicationState.Instance.WhatsNewFeed;

			_data = ( XmlDataProvider )this.FindResource( @"dataProvider" );
			if( _data != null )
			{
				// Loading synchronously fills the provider from the feed's in-memory document
				// before the first binding refresh below.
				_data.IsAsynchronous = false;
				_data.Document = _feed.Document;
				_data.InitialLoad();
			}
			
			wireEvents( true );

			// Called once directly so the controls reflect the feed before any change event fires;
			// the handler ignores its event arguments.
			WhatsNewFeed_PropertyChanged( _feed, null );

			updateText();
		}

		private void wireEvents( bool listen )
		{
			if( listen )
			{
				this.Loaded += new RoutedEventHandler( WhatsNewWindow_Loaded );
				_feed.PropertyChanged += new PropertyChangedEventHandler( WhatsNewFeed_PropertyChanged );

				// The loader's State is a dependency property, so its changes are observed through
				// a property descriptor. Removal uses the same property, target and handler so
				// that subscription is dropped.
				DependencyPropertyDescriptor dpd = DependencyPropertyDescriptor.FromProperty( RemoteXamlLoader.StateProperty, typeof( RemoteXamlLoader ) );
				if( dpd != null )
				{
					dpd.AddValueChanged( loader, new EventHandler( OnValueChanged ) );
				}
			}
			else
			{
				this.Loaded -= new RoutedEventHandler( WhatsNewWindow_Loaded );
				_feed.PropertyChanged -= new PropertyChangedEventHandler( WhatsNewFeed_PropertyChanged );

				DependencyPropertyDescriptor dpd = DependencyPropertyDescriptor.FromProperty( RemoteXamlLoader.StateProperty, typeof( RemoteXamlLoader ) );
				if( dpd != null )
				{
					dpd.RemoveValueChanged( loader, new EventHandler( OnValueChanged ) );
				}
			}
		}

		private void WhatsNewWindow_Loaded( object sender, RoutedEventArgs e )
		{
			if( this.WindowState != WindowState.Minimized )
			{
				WpfHelper.CenterOverWindow( this, Application.Current.MainWindow );
				EnsureVisible();
			}
			else
			{
				//  Looking for flash that stops after "click"
				this.StateChanged += WhatsNewWindow_StateChanged;
				// A minimized window flashes instead of being centered.
				// WhatsNewWindow_StateChanged stops the flash on the first state change and then
				// unsubscribes.
				WpfHelper.FlashWindow( this, 6, 0, 2000 );
			}
		}

		private void WhatsNewWindow_StateChanged( object sender, EventArgs e )
		{
			this.StateChanged -= WhatsNewWindow_StateChanged;
			WpfHelper.FlashWindow( this, 0, 0, 0 );
		}

		protected override void OnClosed( EventArgs e )
		{
			wireEvents( false );
			base.OnClosed( e );
			// Cleared after closing so that the next Show builds a new window.
			_instance = null;
		}
		#endregion

		#region Update UI
		private void OnValueChanged( object sender, EventArgs e )
		{
			updateText();
		}

		void WhatsNewFeed_PropertyChanged( object sender, PropertyChangedEventArgs e )
		{
			// The paging controls need at least two items and the loader at least one. With no
			// items, DataContext stays null and nothing else is updated.
			Visibility vis = _feed.Items.Count > 1 ? Visibility.Visible : Visibility.Hidden;
			nextButton.Visibility			= vis;
			previousButton.Visibility		= vis;
			pageNumberText.Visibility		= vis;

			loader.Visibility = _feed.Items.Count >= 1 ? Visibility.Visible : Visibility.Hidden;

			DataContext = null;
			if( loader.Visibility == Visibility.Hidden )
				return;

			if( _data != null )
			{
				//	Select the current item by its original position in the feed
				_data.XPath = string.Format( @"ArrayOfItem/Item[{0}]", _feed.CurrentItem.OriginalIndex + 1 );
			}
			DataContext = _data;

			loader.Source			= new Uri( _feed.CurrentItem.Template );

			// Uses the 1-based position in Items, so the third of five items reads "3 of 5".
			pageNumberText.Text		= string.Format( "{0} of {1}", _feed.Items.IndexOf( _feed.CurrentItem ) + 1, _feed.Items.Count );
			nextButton.IsEnabled	= _feed.HasNext;
			previousButton.IsEnabled= _feed.HasPrevious;

			Metrics.TrackPage( base.GetType().ToString(), new string[] { "AdID", _feed.CurrentItem.ID } );
		}
		#endregion

		#region Window UI Events
		void close_Click( object sender, RoutedEventArgs e )
		{
			this.Close();
		}

		void previous_Click( object sender, RoutedEventArgs e )
		{
			if( _feed != null )
				_feed.Previous();
		}

		void next_Click( object sender, RoutedEventArgs e )
		{
			if( _feed != null )
				_feed.Next();
		}
		#endregion

		protected override void OnClosing( CancelEventArgs e )
		{
			//	Need to save state
			_feed.Save();
			base.OnClosing( e );
		}

		private void updateText()
		{
			// Checks run in priority order: loading first, then any feed or loader error, then an
			// empty feed. Only when none of these applies is the message collapsed, letting the
			// loaded template show.
			if( loader.State == RemoteXamlLoaderState.Loading )
			{
				text.Text = "Loading..";
				text.Visibility = Visibility.Visible;
			}
			else if( _feed == null ||
					 ! string.IsNullOrEmpty( _feed.Error ) ||
					 loader.State == RemoteXamlLoaderState.SourceError ||
					 loader.State == RemoteXamlLoaderState.ContentError )
			{
				text.Text = @"""What's New"" is temporarily unavailable.  Please try again later.";
				text.Visibility = Visibility.Visible;
			}
			else if( _feed.Items.Count == 0 )
			{
				text.Text = @"There are no news items at this time.";
				text.Visibility = Visibility.Visible;
			}
			else
			{
				text.Visibility = Visibility.Collapsed;
			}
		}

		#region Data members
		private static SkinnedWindow _instance = null;
		#endregion
	}
}
