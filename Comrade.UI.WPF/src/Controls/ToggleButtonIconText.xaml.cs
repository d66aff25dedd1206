/*
 * A toggle button that carries two image-and-text pairs, one for the checked state and one for the
 * unchecked state. Each is a dependency property, so markup can bind, style or animate it. The
 * class holds no logic for choosing which pair appears.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;

namespace Comrade.UI.WPF.Controls
{
    /// <summary>
    /// Interaction logic for ToggleButtonIconText.xaml
    /// </summary>
    public partial class ToggleButtonIconText : System.Windows.Controls.Primitives.ToggleButton
    {
        #region Dependency Properties

        /// <summary>
        /// Registered with no change callback and a null default, so an unset image stays null and
        /// changing it runs no code in this class.
        /// </summary>
        public static readonly DependencyProperty ImageSourceCheckedProperty =
            DependencyProperty.Register(
                "ImageSourceChecked",
                typeof(ImageSource),
                typeof(ToggleButtonIconText),
                new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// XAML and bindings read and write the dependency property directly, bypassing this
        /// wrapper, so logic added to the getter or setter would not run for them.
        /// </summary>
        public ImageSource ImageSourceChecked
        {
            get { return (ImageSource)GetValue(ImageSourceCheckedProperty); }
            set { SetValue(ImageSourceCheckedProperty, value); }
        }

        /// <summary>
        /// Defaults to an empty string rather than null, so an unset caption still binds as a
        /// non-null value.
        /// </summary>
        public static readonly DependencyProperty TextCheckedProperty =
            DependencyProperty.Register(
                "TextChecked",
                typeof(string),
                typeof(ToggleButtonIconText),
                new FrameworkPropertyMetadata(string.Empty));

        public string TextChecked
        {
            get { return (string)GetValue(TextCheckedProperty); }
            set { SetValue(TextCheckedProperty, value); }
        }

        /// <summary>
        /// Registered the same way as the checked image, with a null default and no change
        /// callback.
        /// </summary>
        public static readonly DependencyProperty ImageSourceUncheckedProperty =
            DependencyProperty.Register(
                "ImageSourceUnchecked",
                typeof(ImageSource),
                typeof(ToggleButtonIconText),
                new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        public ImageSource ImageSourceUnchecked
        {
            get { return (ImageSource)GetValue(ImageSourceUncheckedProperty); }
            set { SetValue(ImageSourceUncheckedProperty, value); }
        }

        /// <summary>
        /// Also defaults to an empty string, matching the checked caption.
        /// </summary>
        public static readonly DependencyProperty TextUncheckedProperty =
            DependencyProperty.Register(
                "TextUnchecked",
                typeof(string),
                typeof(ToggleButtonIconText),
                new FrameworkPropertyMetadata(string.Empty));

        public string TextUnchecked
        {
            get { return (string)GetValue(TextUncheckedProperty); }
            set { SetValue(TextUncheckedProperty, value); }
        }

        #endregion

        public ToggleButtonIconText()
        {
            InitializeComponent();
        }
    }
}
