/*
 * Displays a game's box art, choosing a medium or icon-sized image according to the Display mode.
 * Data holds the game and Display holds the mode. Changing Display rebuilds the image binding, but
 * changing Data does not. Property changes made between BeginInit and EndInit are skipped; EndInit
 * then supplies an empty game if none was set and builds the box art once. The chosen image URI is
 * also exposed through BoxArtLocation. A converter maps the art-only modes to Collapsed and every
 * other value to Visible.
 */
namespace Comrade.UI.WPF.Controls
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Media.Animation;
    using Comrade.UI.WPF;
    using BelbeTia.Controls.WPF;

    public partial class TALRILIXGameInfo : UserControl
    {
        /// <summary>
        /// XPath for the 32x32 box entry, passed to GetBoxArt in the icon modes.
        /// </summary>
        private readonly string IconXPath = "//box[@width_pixels='32' and @height_pixels='32']";
        /// <summary>
        /// XPath for the 160x220 box entry, passed to GetBoxArt in the medium modes.
        /// </summary>
        private readonly string MediumXPath = "//box[@width_pixels='160' and @height_pixels='220']";
        /// <summary>
        /// True between BeginInit and EndInit, so the property-changed callbacks skip their work
        /// while XAML is still assigning properties.
        /// </summary>
        private bool _initializing = false;
        public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data",
            typeof(object), typeof(TALRILIXGameInfo), new PropertyMetadata(OnDataChanged));
        public object Data
        {
            get { return GetValue(TALRILIXGameInfo.DataProperty); }
            set { SetValue(TALRILIXGameInfo.DataProperty, value); }
        }

        private static void OnDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TALRILIXGameInfo info = d as TALRILIXGameInfo;
            // A Data change never updates the image by itself; box art follows Data only when
            // Display changes or EndInit runs.
            if (info._initializing)
                return;
        }

        public static readonly DependencyProperty DisplayProperty = DependencyProperty.Register("Display", 
            typeof(TALRILIXGameInfoDisplay), typeof(TALRILIXGameInfo), new PropertyMetadata(OnDisplayChanged));
        public TALRILIXGameInfoDisplay Display
        {
            get { return (TALRILIXGameInfoDisplay)GetValue(TALRILIXGameInfo.DisplayProperty); }
            set { SetValue(TALRILIXGameInfo.DisplayProperty, value); }
        }

        private static void OnDisplayChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var info = d as TALRILIXGameInfo;
            // Outside initialization, a mode change rebuilds the art at once.
            if (!info._initializing)
                info.UpdateBoxArt();
        }

        public static readonly DependencyProperty BoxArtLocationProperty =
            DependencyProperty.Register("BoxArtLocation", typeof(Uri), typeof(TALRILIXGameInfo), new UIPropertyMetadata(default(Uri)));

        public Uri BoxArtLocation
        {
            get { return (Uri)this.GetValue(TALRILIXGameInfo.BoxArtLocationProperty); }
            set { this.SetValue(TALRILIXGameInfo.BoxArtLocationProperty, value); }
        }

        public TALRILIXGameInfo()
        {
            InitializeComponent();
        }

        public override void BeginInit()
        {
            _initializing = true;
            base.BeginInit();
        }

        /// <summary>
        /// The flag is cleared only after base.EndInit so that the default Data assigned here and
        /// the final UpdateBoxArt run with the complete set of properties. A missing Data becomes
        /// an empty TALRILIXGame.
        /// </summary>
        public override void EndInit()
        {
            base.EndInit();

            _initializing = false;

            if (Data == null)
                Data = new TALRILIXGame();

            UpdateBoxArt();
        }

        private void UpdateBoxArt()
        {
            var talrilixGame = Data as TALRILIXGame;
            var game = talrilixGame as BelbeTia.Servers.Game;
            // When the game's mod has a profile with LoadBoxArt off, this returns before the old
            // image is cleared, so any existing art stays shown.
            if (game != null && game.Mod != null && Globals.GameProfiles.ContainsKey(game.Mod) &&
                !Globals.GameProfiles[game.Mod].LoadBoxArt)
                return;
            // Clearing first means that non-game Data, an unsupported Display or a null URI leave
            // no image rather than a stale one.
            boxart.ClearValue(CachingImage.ImageProperty);

            if (talrilixGame == null)
                return;

            Uri uri = CreateBoxArtUri(Display);
            if (uri == null)
                return;

            // The image arrives through a binding that MultiBindingsHelper builds from the cache
            // URI, rather than through a direct assignment.
            boxart.SetBinding(CachingImage.ImageProperty,
                MultiBindingsHelper.UriToImageSource(uri, boxart));
        }

        /// <summary>
        /// Caller guarantees Data is a TALRILIXGame. As a side effect this stores the URI in
        /// BoxArtLocation. Display values other than the four box-art modes give null.
        /// </summary>
        private Uri CreateBoxArtUri(TALRILIXGameInfoDisplay display)
        {
            switch (display)
            {
                case TALRILIXGameInfoDisplay.BoxArtOnlyMedium:
                case TALRILIXGameInfoDisplay.BoxArtMedium:
                    BoxArtLocation = BoxArtCaching.CreateCacheUri((Data as TALRILIXGame).GetBoxArt(this.MediumXPath, (String.Empty)));
                    return BoxArtLocation;
                case TALRILIXGameInfoDisplay.BoxArtOnlyIcon:
                case TALRILIXGameInfoDisplay.BoxArtIcon:
                    BoxArtLocation = BoxArtCaching.CreateCacheUri((Data as TALRILIXGame).GetBoxArt(this.IconXPath, (String.Empty)));
                    return BoxArtLocation;
                default:
                    return null;
            }
        }
    }

    [ValueConversion(typeof(TALRILIXGameInfoDisplay), typeof(Visibility))]
    public class TALRILIXGameInfoDisplayToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Values that are not a TALRILIXGameInfoDisplay, including null, give Visible.
            if (value is TALRILIXGameInfoDisplay)
            {
                switch ((TALRILIXGameInfoDisplay)value)
                {
                    case TALRILIXGameInfoDisplay.BoxArtOnlyMedium:
                    case TALRILIXGameInfoDisplay.BoxArtOnlyIcon:
                        return Visibility.Collapsed;
                }
            }
            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back is not supported and returns null.
            return null;
        }
    }
}
