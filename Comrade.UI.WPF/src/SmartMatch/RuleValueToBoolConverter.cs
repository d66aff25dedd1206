using System;
using System.Globalization;
using System.Windows.Data;
using Comrade.SmartMatch;

namespace Comrade.UI.WPF.SmartMatch
{
    /// <summary>
    /// Shows a check filter's value ("1" or "0", empty for either) as a check box's state, and
    /// writes the state back the same way.
    /// </summary>
    [ValueConversion(typeof(string), typeof(bool?))]
    public class RuleValueToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (String.IsNullOrEmpty(value as string))
                return null;
            return GameRule.StringToBool((string)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is bool))
                return String.Empty;
            return (bool)value ? "1" : "0";
        }
    }
}
