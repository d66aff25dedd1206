using BelbeTia.Presence;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Comrade.UI.WPF.Util
{
    [ValueConversion(typeof(OnlineMode), typeof(Object))]
    class OnlineModeToResourceKeyConverter : IValueConverter
    {
        /// <summary> The prefix identification for an online mode icon resource </summary>
        const string keyPrefix = "icon_status_";

        /// <summary>
        /// Helper method to convert between the Online mode and the icon resource key
        /// </summary>
        /// <param name="mode">The online mode to get resource key for</param>
        /// <returns>The resource key for the online mode parameter</returns>
        public static string Convert(OnlineMode mode)
        {
            // The key is the prefix plus the lower-cased mode name, so OnlineMode.Unknown gives
            // "icon_status_unknown".
            return keyPrefix + mode.ToString().ToLower();
        }

        public Object Convert(Object value, Type targetType, Object parameter,
            CultureInfo culture)
        {
            var mode = (OnlineMode)value;
            return Convert(mode);
        }

        public Object ConvertBack(Object value, Type targetType,
            Object parameter, CultureInfo culture)
        {
            // Anything that is not a string maps to Unknown.
            if (value == null || !(value is string)) return OnlineMode.Unknown;
            string s = (string)value;
            s = s.Substring(keyPrefix.Length);
            OnlineMode status;
            try
            {
                // Parsing ignores case, so the lower-cased keys from Convert round-trip to their
                // modes.
                status = (OnlineMode)Enum.Parse(typeof(OnlineMode), s, true);
            }
            catch
            {
                // A suffix that names no mode maps to Unknown.
                status = OnlineMode.Unknown;
            }
            return status;

        }
    }
}
