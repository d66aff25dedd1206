using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BelbeTia.Controls.WPF;
using BelbeTia.Core.Net;

namespace Comrade.UI.WPF.Controls
{
    /// <summary>
    /// Displays the portrait image of an asset.
    /// When the asset's location changes the image gets updated too.
    /// </summary>
    public class PortraitImage : Image
    {
        /// <summary>
        /// Dependency property for the asset property.
        /// </summary>
        public static DependencyProperty AssetProperty = DependencyProperty.Register(
            "Asset", // name
            typeof(Asset), // the property type
            typeof(PortraitImage), // the owner of this property
            new PropertyMetadata(null));
		
        /// <summary>
        /// Gets/sets the asset to be used.
        /// </summary>
        public Asset Asset
        {
            get { return (Asset)GetValue(AssetProperty); }
            set { SetValue(AssetProperty, value); }
        }

        /// <summary>
        /// Holds a reference to the last used asset.
        /// </summary>
        Asset asset = null;

        /// <summary>
        /// Loads the class.
        /// </summary>
        public PortraitImage()
        {
            // add handlers
            Loaded += PortraitImage_Loaded;
            Unloaded += PortraitImage_Unloaded;
        }

        /// <summary>
        /// Starts watching the current asset as this class is being loaded.
        /// </summary>
        private void PortraitImage_Loaded(object sender, RoutedEventArgs e)
        {
            // Reattaches on each load, because unloading detached the handler; an asset set before
            // the first load is attached already, so it is detached first to be watched once.
            if (asset != null)
            {
                asset.PropertyChanged -= asset_PropertyChanged;
                asset.PropertyChanged += asset_PropertyChanged;
            }
        }

        /// <summary>
        /// Removes the event handlers as this class is being unloaded.
        /// </summary>
        private void PortraitImage_Unloaded(object sender, RoutedEventArgs e)
        {
            // Detaching on unload stops the asset's event from holding on to an image that is no
            // longer shown.
            if (asset != null)
                asset.PropertyChanged -= asset_PropertyChanged;
        }


        /// <summary>
        /// When a dependency property changed this is called.  If its an
        /// asset class we then update the icon.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Only Asset changes reload the picture; every change still reaches the base class.
            if (e.Property == AssetProperty)
                updatePortrait(e.NewValue as Asset);

            base.OnPropertyChanged(e);
        }

        /// <summary>
        /// Called when the image location changed for the asset.  It then
        /// updates the portrait.
        /// </summary>
        private void asset_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Changes to any other asset property leave the image as it is.
            if (e.PropertyName != "Location")
                return;
            Asset a = sender as Asset;
            updateLocation(a.Location);
        }
	

        /// <summary>
        /// Method that looks up the image based on the location string
        /// then updates the source property of the image.
        /// </summary>
        private void updateLocation(String loc)
        {
            // get portrait
            ImageSource portrait = null;

            if (!String.IsNullOrEmpty(loc))
            {
                // get correct image path
                portrait = ImagePathConverter.ImageSourceFromPath(loc);
            }

            // A missing location, or a path that does not resolve, shows the unknown-buddy image
            // instead.
            if (portrait == null) // get unknown
            {
                try
                {
                    portrait = Application.Current.TryFindResource("UnknownBuddyImageSource") as ImageSource;
                }
                catch { }
            }
            // If even the fallback resource is absent, the previous Source stays.
            if (portrait == null) return;
            Source = portrait;
        }

        /// <summary>
        /// Updates the portrait image based on the asset.
        /// </summary>
        private void updatePortrait(Asset pa)
        {
            // Reassigning the same asset returns early, so its handler is never attached twice.
            if (pa == asset) return;

            // stop watching old one
            if (asset != null)
                asset.PropertyChanged -= asset_PropertyChanged;

            asset = pa;

            // start watching new one
            if (asset != null)
            {
                asset.PropertyChanged += asset_PropertyChanged;
                updateLocation(asset.Location);
            }
            else
                updateLocation(null);
        }
    }
}
