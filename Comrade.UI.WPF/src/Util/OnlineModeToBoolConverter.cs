/*
 * Gives true when a bound value's text equals the converter parameter's text; conversion back is
 * not supported.
 */
using System;
using System.Windows.Data;

namespace Comrade.UI.WPF.Util
{
    [ValueConversion(typeof(bool), typeof(Object))]
    public class OnlineModeToBoolConverter : IValueConverter
    {
        #region IValueConverter Members

        public Object Convert(Object value, Type targetType,
            Object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return false;

            // The comparison is case-sensitive, so a parameter "Online" matches only a value whose
            // ToString gives "Online", not "online".
            return (string.Compare(value.ToString(), parameter.ToString()) == 0);
        }

        public Object ConvertBack(Object value, Type targetType,
            Object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
