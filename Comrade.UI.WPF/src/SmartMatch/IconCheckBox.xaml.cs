/*
 * Shows a boolean rule as an icon with a title, driven by the DataContext. When the DataContext
 * becomes a ServerRuleBoolHost, the host is stored, the icon is picked from its value and its
 * title is copied into the text. Any other DataContext clears the stored host but leaves the
 * current icon and text on screen. Icons come from application resources by relative path, and a
 * missing or unreadable resource gives null rather than an exception.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Resources;

using BelbeTia.Services;
using Comrade.SmartMatch;

namespace Comrade.UI.WPF.SmartMatch
{
    public partial class IconCheckBox : UserControl
    {
        private ServerRuleBoolHost host;
        /// <summary>
        /// Read only inside setImage, so a new value shows after the next DataContext change.
        /// </summary>
        public int UncheckedAlpha { get { return alpha; } set { alpha = value; } }
        private int alpha = 255;

        public IconCheckBox()
        {
            InitializeComponent();
            // The control re-reads the host only when the DataContext is replaced.
            DataContextChanged += new DependencyPropertyChangedEventHandler(IconCheckBox_DataContextChanged);
        }

        ~IconCheckBox()
        {
        }

        void IconCheckBox_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            host = DataContext as ServerRuleBoolHost;
            if (host == null) return;
            setImage();
            text.Text = host.Title;
        }

        private void setImage()
        {
            if (host == null || image == null) return;
            BitmapImage source;
            if (GameRule.StringToBool(host.Value))
            {
                // A checked image is opaque. A rule-specific image is tried first; checked.png is
                // used when it is missing.
                image.Opacity = 1;
                // If RuleTitle returns "pvp", the path is /images/pvp.png.
                string path = "/images/" + host.Service.RuleTranslator.RuleTitle("-result", host.Key) + ".png";
                source = load(path);
                if (source == null)
                {
                    source = load("/images/checked.png");
                }
            }
            else
            {
                // UncheckedAlpha is on the 0-255 scale, Opacity on 0-1.
                image.Opacity = alpha / 255.0;
                source = load("/images/unchecked.png");
            }
            image.Source = source;
        }

        private BitmapImage load(string path)
        {
            try
            {
                // Errors while finding or decoding the resource are caught below, so callers get
                // null and can fall back.
                StreamResourceInfo info = Application.GetResourceStream(new Uri(path, UriKind.Relative));
                if (info == null || info.Stream == null) return null;
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = info.Stream;
                image.EndInit();
                // A frozen bitmap is read-only and can be shared across threads.
                if (image.CanFreeze) image.Freeze();
                return image;
            }
            catch { }
            return null;
        }
    }
}
