/*
 * Binding converter that makes an element Visible only for a DigitalItem in the PatchReady or
 * PatchReadyAlreadyInserted state. Null or other input gives Collapsed. It works one way only,
 * since ConvertBack throws NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Comrade.DigitalLibrary;

namespace Comrade.UI.WPF.Util
{
	[ValueConversion(typeof(DigitalItem), typeof(Visibility))]
	public class PatchReadyVisibilityConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			DigitalItem digi = value as DigitalItem;
			if (digi == null)
				return Visibility.Collapsed;

			return (digi.State == DigitalItem.StateEnum.PatchReady ||
					 digi.State == DigitalItem.StateEnum.PatchReadyAlreadyInserted) ? Visibility.Visible : Visibility.Collapsed;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
