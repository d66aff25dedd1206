/*
 * Turns a Service into a bool using ApplicationState.Instance.CanQueryGame, for bindings that
 * enable or disable smart-match actions. A value that is not a Service gives false.
 */
using System;
using System.Windows.Data;
using System.Windows;
using BelbeTia.Services;

namespace Comrade.UI.WPF.Util
{
    [ValueConversion(typeof(Service), typeof(bool))]
    public class CanSmartMatchConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Service service = value as Service;
            if (service == null)
                return false;

            bool result = ApplicationState.Instance.CanQueryGame(service);

            // Any non-null ConverterParameter inverts the result, even the string "false".
            if (parameter != null)
                result = !result;

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
