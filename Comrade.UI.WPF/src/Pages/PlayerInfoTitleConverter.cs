using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Comrade.UI.WPF.Pages
{
    [ValueConversion(typeof(int), typeof(string))]
    public class PlayerInfoTitleConverter : IValueConverter
    {
        #region Public Methods
        ///<summary>
        /// Converts a value.
        ///</summary>
        ///<returns>
        ///A converted value. If the method returns null, the valid null value is used.
        ///</returns>
        ///<param name="value">The value produced by the binding source.</param>
        ///<param name="targetType">The type of the binding target property.</param>
        ///<param name="parameter">The converter parameter to use.</param>
        ///<param name="culture">The culture to use in the converter.</param>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that is not an int is treated as profile 0.
            int profileId = (value is int) ? (int)value : 0;

            // UnsetValue makes the binding fall back to its FallbackValue or the property default
            // instead of showing an empty title.
            if (profileId == 0) return DependencyProperty.UnsetValue;

            // get the person    
            Person person =  ApplicationState.GetPerson(profileId);
            // A person that is not found, or has no profile or nickname, falls back the same way
            // as profile 0.
            if (person == null || person.Profile == null || string.IsNullOrEmpty(person.Profile.UniqueNick))
                return DependencyProperty.UnsetValue;

            // For the nickname "Ace" this gives "Profile / Ace".
            return string.Format("Profile / {0}", person.Profile.UniqueNick);
        }

        ///<summary>
        /// Converts a value.
        ///</summary>
        ///<returns>
        ///A converted value. If the method returns null, the valid null value is used.
        ///</returns>
        ///<param name="value">The value that is produced by the binding target.</param>
        ///<param name="targetType">The type to convert to.</param>
        ///<param name="parameter">The converter parameter to use.</param>
        ///<param name="culture">The culture to use in the converter.</param>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
