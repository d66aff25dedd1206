/*
 * Formats a UInt32 rate in bytes per second as download text, picking the unit at 1024-based
 * thresholds.
 */
using System;
using System.Windows.Data;

namespace Comrade.UI.WPF.Controls
{
	[ValueConversion(typeof(UInt32),typeof(string))]
	public class UInt32ToDataRateConverter : IValueConverter
	{
		#region IValueConverter Members

		public object Convert (object value,Type targetType,object parameter,System.Globalization.CultureInfo culture)
		{
			if (value == null || !(value is UInt32))
				return System.Windows.DependencyProperty.UnsetValue;
			UInt32 rate = (UInt32)value;
			// A zero rate shows plain "Downloading..." with no figure.
			if(rate == 0)
				return "Downloading...";
			// The thresholds here are inclusive: 1024 shows "1024 B/s", and 1048576 shows "1024.0
			// KB/s".
			if(rate <= 1024)
				return string.Format("Downloading {0:F0} B/s",rate/1.0);
			if(rate <= 1024*1024)
				return string.Format("Downloading {0:F1} KB/s",rate/1024.0);
			// For example, 3145728 divided by 1048576 gives "Downloading 3.0 MB/s"; from
			// 1073741824 upward, GB/s is used.
			if(rate < 1024*1024*1024)
				return string.Format("Downloading {0:F1} MB/s",rate/(1024.0*1024.0));
			return string.Format("Downloading {0:F1} GB/s",rate/(1024.0*1024.0*1024.0));
		}

		public object ConvertBack (object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		#endregion
	}
}
