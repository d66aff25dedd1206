/*
 * Shows a service's image file, or a text element when the file is absent. While loaded, Service
 * follows the DataContext. Each Service change moves the FileChanged subscription from the old
 * service to the new one, calls Join on the new one and recomputes Location from the service's
 * path for ServiceImage.FileName. A Location change checks the disk, then sets HasImage and swaps
 * the image and text visibility. When the bound service reports a change to its image file,
 * Location is cleared and recomputed, so an unchanged path still triggers a fresh disk check.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BelbeTia.Services;
using System.IO;

namespace Comrade.UI.WPF.Controls
{
	/// <summary>
	/// Interaction logic for ServiceImageControl.xaml
	/// </summary>
	public partial class ServiceImageControl : UserControl
	{
		public ServiceImageControl()
		{
			InitializeComponent();
			this.Loaded += new RoutedEventHandler(ServiceImageControl_Loaded);
			this.Unloaded += new RoutedEventHandler(ServiceImageControl_Unloaded);
		}

		/// <summary>
		/// DataContext is read on load and then followed. Unloaded undoes the subscription and sets
		/// Service to null, which through OnServiceChanged also drops the FileChanged handler.
		/// </summary>
		private void ServiceImageControl_Loaded(object sender, RoutedEventArgs e)
		{
			Service = DataContext as Service;
			this.DataContextChanged += new DependencyPropertyChangedEventHandler(ServiceImageControl_DataContextChanged);
		}

		private void ServiceImageControl_Unloaded(object sender, RoutedEventArgs e)
		{
			this.DataContextChanged -= new DependencyPropertyChangedEventHandler(ServiceImageControl_DataContextChanged);
			Service = null;
		}

		private void ServiceImageControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			Service = DataContext as Service;
		}

		public Service Service
		{
			get { return (Service)GetValue(ServiceProperty); }
			set { SetValue(ServiceProperty, value); }
		}

		public static readonly DependencyProperty ServiceProperty =
			DependencyProperty.Register("Service", typeof(Service), typeof(ServiceImageControl),
			new FrameworkPropertyMetadata(
				(Service)null,
				new PropertyChangedCallback(OnServiceChanged)));

		/// <summary>
		/// This callback is registered in the property metadata and fires only when the value
		/// actually changes. Assigning the same service again therefore does not call Join again.
		/// </summary>
		private static void OnServiceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ServiceImageControl ctl = (ServiceImageControl)d;
			ctl.handleServiceChanged((Service)e.NewValue, (Service)e.OldValue);
		}

		/// <summary>
		/// The old service is unhooked before the new one is hooked, so at most one service's
		/// FileChanged reaches this control.
		/// </summary>
		public void handleServiceChanged(Service service, Service oldValue)
		{
			if (oldValue != null)
				oldValue.FileChanged -= new ServiceFileChangedEventHandler(service_FileChanged);
			if (service != null)
			{
				service.FileChanged += new ServiceFileChangedEventHandler(service_FileChanged);
				service.Join();
			}
			// This also runs when service is null, which clears Location.
			updateLocation();
		}

		public bool HasImage
		{
			get { return (bool)GetValue(HasImageProperty); }
			set { SetValue(HasImageProperty, value); }
		}

		public static readonly DependencyProperty HasImageProperty =
			DependencyProperty.Register("HasImage", typeof(bool), typeof(ServiceImageControl),
			new FrameworkPropertyMetadata(false));


		#region View
		public ServiceImage.ServiceImageView View
		{
			get { return (ServiceImage.ServiceImageView)GetValue(ViewProperty); }
			set { SetValue(ViewProperty, value); }
		}

		public static readonly DependencyProperty ViewProperty =
			DependencyProperty.Register("View", typeof(ServiceImage.ServiceImageView), typeof(ServiceImageControl),
			new FrameworkPropertyMetadata(default(ServiceImage.ServiceImageView)));
		#endregion

		#region Location
		private void service_FileChanged(object sender, ServiceFileChangedEventArgs e)
		{
			// Only handle file change if it relates to our service
			if (e.Service != Service) return;

			// Check file name
			if (e.FileName != ServiceImage.FileName)
				return;

			// Refresh the location: the same path may now hold the file, so it is cleared first
			Location = null;
			updateLocation();
		}

		public string Location
		{
			get { return (string)GetValue(LocationProperty); }
			set { SetValue(LocationProperty, value); }
		}

		public static readonly DependencyProperty LocationProperty =
			DependencyProperty.Register("Location", typeof(string), typeof(ServiceImageControl),
			new FrameworkPropertyMetadata(
				(string)null,
				new PropertyChangedCallback(OnLocationChanged)));

		private static void OnLocationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ServiceImageControl ctl = (ServiceImageControl)d;
			ctl.handleLocationChanged((string)e.NewValue, (string)e.OldValue);
		}

		/// <summary>
		/// A null-to-null change returns without touching visibility.
		/// </summary>
		private void handleLocationChanged(string location, string oldValue)
		{
			if (location == null && oldValue == null) return;
			// The comparison ignores case: "C:\A.png" to "c:\a.png" counts as unchanged and skips
			// the disk check.
			if (String.Compare(oldValue, location, true) == 0) return;

			// Internally check file existance
			if (File.Exists(location))
			{
				HasImage = true;
				text.Visibility = Visibility.Collapsed;
				image.Visibility = Visibility.Visible;
			}
			else
			{
				HasImage = false;
				image.Visibility = Visibility.Collapsed;
				text.Visibility = Visibility.Visible;
			}
		}
		#endregion

		#region Utility Methods

		/// <summary>
		/// Without a service Location becomes null; otherwise the service supplies the path for the
		/// image file name.
		/// </summary>
		private void updateLocation()
		{
			if (Service == null)
			{
				Location = null;
				return;
			}
			Location = Service.GetFilePath(ServiceImage.FileName);
		}
		#endregion
	}
}
