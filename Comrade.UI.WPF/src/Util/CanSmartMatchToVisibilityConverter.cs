/*
 * Turns a Service into a Visibility: Visible when ApplicationState.Instance.CanQueryGame allows
 * it, and Collapsed or Hidden otherwise. The converter parameter picks which of those two hidden
 * states is used and whether the test is inverted.
 */
using System;
using System.Linq;
using System.Windows.Data;
using System.Windows;
using BelbeTia.Services;

namespace Comrade.UI.WPF.Util
{
    /// <summary>
    /// Converts a service into a visibility, depending on whether the game can be queried.
    /// </summary>
    [ValueConversion(typeof(Service), typeof(Visibility))]
    public class CanSmartMatchToVisibilityConverter : IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // UnsetValue lets the binding fall back to the property's default or FallbackValue.
            if (value == null)
                return DependencyProperty.UnsetValue;

            bool result = false;
            Visibility collapsedState = Visibility.Collapsed;

            // A non-Service value leaves result false, so it gets the hidden state unless
            // inverted.
            if (value is Service)
                result = ApplicationState.Instance.CanQueryGame((Service)value);

            if (parameter != null)
            {
                string param = parameter.ToString().ToLower();
                // Matching is case-insensitive. "Hide" (length 4) only switches to Hidden,
                // "NotHide" (length 7) also inverts, and any other parameter inverts and keeps
                // Collapsed.
                if (param.Contains("hide"))
                {
                    collapsedState = Visibility.Hidden;
                    if (param.Length > 4)
                        result = !result;
                }
                else
                    result = !result;
            }

            return result ? Visibility.Visible : collapsedState;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion

    }
}
