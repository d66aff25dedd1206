/*
 * Turns a uint number of seconds into a "time left HH:MM:SS" string for one-way bindings. Zero
 * gives an empty string, and any non-uint value gives UnsetValue.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace Comrade.UI.WPF.Controls
{
	[
	ValueConversion( typeof( uint ), typeof( string ) )
	]
	public class UInt32ToTimeRemainingConverter : IValueConverter
	{

		#region IValueConverter Members

		public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
		{
			if( ! ( value is uint ) )
				return DependencyProperty.UnsetValue;

			uint input = ( uint )value;
			if( input == 0 )
				return string.Empty;

			// Hours are not wrapped at 24: 90061 seconds gives 25 hours, 1 minute and 1 second,
			// shown as 25:01:01.
			int	hours	= ( int )( input / 3600 );
			int	minutes	= ( int )( ( input / 60 ) % 60 );
			int	seconds	= ( int )( input % 60 );

			return string.Format( @"time left {0:D2}:{1:D2}:{2:D2}", hours, minutes, seconds );
		}

		public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
		{
			throw new NotSupportedException();
		}

		#endregion
	}
}
