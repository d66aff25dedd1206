/*
 * Decides whether a patch indicator shows for a service, combining a notice list and a service
 * supplied through a multi-binding.
 */
using System;
using System.Windows;
using System.Windows.Data;
using Comrade.Reactions;
using BelbeTia.Core.Reactions;
using BelbeTia.Services;
using Notices = Comrade.Reactions.Notices;

namespace Comrade.UI.WPF
{
    public class NoticesAndServiceToPatchVisibilityConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members
        /// <summary>
        /// Scans the values in any order, keeping the last Notices and the last Service seen, and
        /// collapses without both. It returns Visible only when some PatchNotice targets this
        /// service and that service's patch notice is not dismissed in the profile options.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Notices notices = null;
            Service service = null;

            // Go through and find the item
            foreach (var value in values)
            {
                if (value is Notices) notices = (Notices)value;
                else if (value is Service) service = (Service)value;
            }

            // Make sure we got an notices and service
            if (notices == null || service == null) return Visibility.Collapsed;

            // Look for a patch notice for service
            foreach (INotice notice in notices)
            {
                if (notice is PatchNotice)
                {
                    PatchNotice patch = (PatchNotice)notice;
                    if (patch.PatchInfo.Service == service && !ApplicationState.Instance.ProfileOptions.ServiceOptions[service].PatchNotice.Dismissed)
                        return Visibility.Visible;
                }
            }

            return Visibility.Collapsed;
        }
        /// <summary>
        /// One-way only; converting back throws.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
