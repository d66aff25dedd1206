/*
 * Multi-value converter that picks a server from a collection of smart-match listeners. values[0]
 * is a user ID, values[1] is the listener collection, and the converter parameter selects the
 * matching rule.
 */
namespace Comrade.UI.WPF.SmartMatch
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    public class BuddiesOnServerConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Fewer than two values, a blank ID or a non-enumerable second value give UnsetValue,
            // which WPF treats as the binding producing no value.
            if (values != null && values.Length >= 2)
            {
                string otherUserID = values[0] as string;
                IEnumerable listeners = values[1] as IEnumerable;

                if (!string.IsNullOrWhiteSpace(otherUserID) && listeners != null)
                {
                    switch (parameter as string)
                    {
                        // Initiator returns the server of the first listener whose short user ID
                        // equals the given ID.
                        case "Initiator":
                            foreach (object initiatorObj in listeners)
                            {
                                ISmartMatchListener initiator = initiatorObj as ISmartMatchListener;
                                if (initiator != null && initiator.OtherUserIDShort == otherUserID)
                                {
                                    return initiator.OtherServer;
                                }
                            }
                            // When nothing matches, control falls through to UnsetValue.
                            break;
                        // Possibles returns the first listener's server; the ID only has to be
                        // non-blank.
                        case "Possibles":
                            foreach (object possibleObj in listeners)
                            {
                                ISmartMatchListener possible = possibleObj as ISmartMatchListener;
                                if (possible != null)
                                {
                                    return possible.OtherServer;
                                }
                            }
                            break;
                        default:
                            // Any other parameter, including null, throws, but only after the
                            // value checks have passed.
                            throw new ArgumentException("parameter");
                    }
                }
            }
            return DependencyProperty.UnsetValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
