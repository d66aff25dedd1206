/*
 * Maps a bool to a mouse cursor for WPF bindings: true gives the hand cursor, and false or any
 * non-bool value gives the arrow. Converting back is not supported.
 */
using System;
using System.Windows.Data;
using System.Windows.Input;

namespace Comrade.UI.WPF
{
    [ValueConversion(typeof(bool), typeof(Cursor))]
    public class BoolToCursorConverter : IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (value is bool && (bool)value ? Cursors.Hand : Cursors.Arrow);
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
