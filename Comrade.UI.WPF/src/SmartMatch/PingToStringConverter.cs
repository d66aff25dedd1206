/*
 * Turns an integer ping into display text: 42 becomes "42 ms". The no-ping sentinel becomes empty
 * text, so no number is shown.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using BelbeTia.Servers;

namespace Comrade.UI.WPF.SmartMatch
{
    [ValueConversion(typeof(int), typeof(String))]
    public class PingToStringConverter : DependencyObject, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast requires a boxed int; a value of any other type throws
            // InvalidCastException.
            int ping = (int)value;
            if (ping == ServerData.NoPing) return string.Empty;
            return string.Format("{0} ms", ping.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return new NotImplementedException();
        }
    }
}
