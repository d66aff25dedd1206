/*
 * Shows a profile's unique nick in place of an int profile ID in bindings. Converting back is not
 * supported.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Comrade.UI.WPF.Util
{
    [ValueConversion(typeof(int), typeof(string))]
    public class ProfileIdToUniqueNickConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            
            // A non-int value and an ID of 0 both give UnsetValue. Any other ID is looked up
            // through ApplicationState.GetPerson, and the person's profile unique nick is
            // returned.
            int id = value is int ? (int)value : 0;
            if (id == 0) return DependencyProperty.UnsetValue;
            //might as well return their uniquenick instead of their profile id                        
            Person person = ApplicationState.GetPerson(id);
            
            return person.Profile.UniqueNick;                        
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
