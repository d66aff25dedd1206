/*
 * A one-way binding converter that shortens a string to its first sentence.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace Comrade.UI.WPF
{
    [ValueConversion(typeof(string), typeof(string))]
    public class FirstSentenceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A non-string value, null included, yields UnsetValue, so the binding falls back to
            // its fallback or default value.
            if (!(value is string))
                return DependencyProperty.UnsetValue;

            string longString = (string)value;
            // Cuts at the earliest '!', '.' or '?' and keeps that mark. For example, "Hi. Bye."
            // gives split 2 and returns "Hi.", while text with no mark comes back whole.
            int split = longString.IndexOfAny(new char[] {'!', '.', '?'});

            if (split >= 0)
                return longString.Substring(0, split + 1);
            else
                return longString;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only display is supported, so two-way bindings fail here.
            throw new NotSupportedException();
        }
    }
}
