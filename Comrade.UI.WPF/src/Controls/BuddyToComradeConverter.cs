/*
 * Turns a BuddySyncInfo.ComradeStatus into display text: True gives "Comrade", Pending gives
 * "Pending" and False gives "Not Yet!". Null or any non-status value yields
 * DependencyProperty.UnsetValue, so the binding falls back. The mapping is one-way, and
 * ConvertBack throws NotSupportedException.
 */
using System;
using System.Windows.Data;
using BelbeTia.Presence;

namespace Comrade.UI.WPF.Controls
{
	[ValueConversion(typeof(BuddySyncControl.BuddySyncInfo.ComradeStatus),typeof(string))]
	public class BuddyToComradeConverter:IValueConverter
	{
		#region IValueConverter Members

		public object Convert(object value,Type targetType,object parameter,System.Globalization.CultureInfo culture)
		{
			if(value == null || !(value is BuddySyncControl.BuddySyncInfo.ComradeStatus))
				return System.Windows.DependencyProperty.UnsetValue;
			BuddySyncControl.BuddySyncInfo.ComradeStatus comrade = (BuddySyncControl.BuddySyncInfo.ComradeStatus)value;
			if(comrade == BuddySyncControl.BuddySyncInfo.ComradeStatus.True)
				return "Comrade";
			else if(comrade == BuddySyncControl.BuddySyncInfo.ComradeStatus.Pending)
				return "Pending";
			else
				return "Not Yet!";
		}

		public object ConvertBack(object value,Type targetType,object parameter,System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		#endregion
	}
}
