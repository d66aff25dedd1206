/*
 * Formats two bound values as a bracketed ratio: 3 and 8 become "(3/8)". Fewer than two values
 * give null. An unset binding on either side gives empty text, so nothing is displayed.
 */
using System;
using System.Windows.Interop;
using System.Globalization;
using System.Windows.Data;

namespace Comrade.UI.WPF.SmartMatch
{
    public class RatioToStringFormatConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.GetLength(0) < 2) return null;
            if (values[0] == System.Windows.DependencyProperty.UnsetValue ||
                values[1] == System.Windows.DependencyProperty.UnsetValue)
                return string.Empty;
            return string.Format("({0}/{1})", values[0], values[1]);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
