using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Comrade.UI.WPF.Util
{
    /// <summary> Converter that picks the DataTemplate for displaying a game in the
    /// display format selected by the user.
    /// <para> The multi-value converter for binding to a <see cref="GameListViewOption"/>
    /// value and a Control. </para>
    /// <para> It uses the GameListViewOption value and the Control
    /// object to find the correct DataTemplate and return it.</para>
    /// </summary>
    public class GameListViewOptionToTemplateConverter : IMultiValueConverter
    {
        /// <summary> Converts source bindings of GameListViewOption and Control object to
        /// the matching DataTemplate.
        /// </summary>
        /// <param name="values">Array of the bound values.
        /// Make sure one element is a GameListViewOption and one is a Control object</param>
        /// <returns>The DataTemplate found, or null if no Control was passed</returns>
        public Object Convert(Object[] values, Type targetType, Object parameter,
            System.Globalization.CultureInfo culture)
        {
            // The bound values may come in any order. Each is sorted by its type, and if two share
            // a type the later one wins.
            Control target = null;
            // If no GameListViewOption is bound, None is used, which falls through to the icon
            // template below.
            GameListViewOption option = GameListViewOption.None;
            foreach (Object v in values)
            { // loop look for the option value and the Control object
                if (v is GameListViewOption)
                    option = (GameListViewOption)v;
                else if (v is Control)
                    target = (Control)v;
            }

            // Without a Control there is no resource scope to search from.
            if (target == null) return null;

            // now find the return DataTemplate
            DataTemplate ret;
            // Only Line selects the text template; every other option, None included, gets
            // the icon template. TryFindResource gives null when the key is absent, so this can
            // still return null.
            if (option == GameListViewOption.Line)
                ret = target.TryFindResource("TextGameTemplate") as DataTemplate;
            else
                ret = target.TryFindResource("IconGameTemplate") as DataTemplate;
            return ret;
        }

        /// <summary>Not needed, dont implement</summary>
        public Object[] ConvertBack(Object value, Type[] targetTypes,
            Object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
