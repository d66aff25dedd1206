/*
 * Supports the download tooltip control. The filter keeps only library items that are still
 * loading. The multi-value converter turns a current and total byte count into a ' - N%
 * downloaded' suffix.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Comrade.DigitalLibrary;
using static BelbeTia.Downloader.Record;

namespace Comrade.UI.WPF.Controls
{
	/// <summary>
	/// Interaction logic for DownloadToolTipControl.xaml
	/// </summary>
	public partial class DownloadToolTipControl : UserControl
    {
        public DownloadToolTipControl()
		{
			this.InitializeComponent();
		}




        /// <summary>
        /// This is the filter handler for a collection view in the control's markup. An entry is
        /// accepted only if it is a DigitalItem with a non-null Record whose State is dsLoading, so
        /// any other entry is hidden.
        /// </summary>
        private void filterDownloads(object sender, FilterEventArgs e)
        {
            DigitalItem item = e.Item as DigitalItem;
            e.Accepted = item != null && item.Record != null && item.Record.State == DownloadState.dsLoading;
        }


    }

    #region Converters

    public class MultiDownloadBytesToStringConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null) return DependencyProperty.UnsetValue;
            // Expects exactly two ulong values, current bytes first and total bytes second.
            // Anything else yields UnsetValue.
            if (values.Length != 2) return DependencyProperty.UnsetValue;

            try
            {
                if (!(values[0] is ulong)) return DependencyProperty.UnsetValue;
                if (!(values[1] is ulong)) return DependencyProperty.UnsetValue;

                ulong cur = (ulong)values[0];
                ulong total = (ulong)values[1];                
                string res;
                // A zero total is reported as 0% so that it is never used as a divisor. Otherwise
                // the percentage is worked out in whole numbers before the cast to double, so it
                // truncates: 199 of 200 gives 19900/200 = 99, which shows as ' - 99% downloaded'.
                if (total == 0)
                    res = " - 0% downloaded";
                else
                    res = string.Format(" - {0:F0}% downloaded", (double)((cur*100)/total));
                return res;
            }
            catch { }

            return DependencyProperty.UnsetValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }

    #endregion

}
