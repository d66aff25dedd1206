/*
 * One-way converter that turns an integer product ID into a product name through
 * CachingHelper.GetProductName.
 */
namespace Comrade.UI.WPF.Pages
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    [ValueConversion(typeof(int), typeof(string))]
    public class SmartMatchTitleConverter : IValueConverter
    {
        /// <summary>
        /// The value is unboxed as int, so any value that is not a boxed int throws an
        /// InvalidCastException.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Set the Smart Match title to the current game's title.
            return CachingHelper.GetProductName((int)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
