/*
 * Two one-way WPF binding converters. The first formats a number as dollars, and the second turns
 * an ImageSource into a frozen BitmapFrame. Both ConvertBack methods throw NotSupportedException.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using BelbeTia.Presence;

namespace Comrade.UI.WPF.Util
{
	[ValueConversion(typeof(string), typeof(string))]
	public class UsCurrencyConverter : IValueConverter
	{
		/// <summary>
		/// Accepts a parsable string, a double or an int; any other type, including null, returns
		/// UnsetValue. For example, "7" gives "$7", and 3.14159 rounds to "$3.14" when the current
		/// culture uses a dot.
		/// </summary>
		public object Convert(Object value, Type targetType,
					Object parameter, System.Globalization.CultureInfo culture)
		{
			double amount = 0;
			if (value is string)
			{
				if (!Double.TryParse((string)value, out amount))
					return DependencyProperty.UnsetValue;
			}
			else if (value is double)
			{
				amount = (double)value;
			}
			else if (value is int)
			{
				amount = (int)value;
			}
			else
			{
				return DependencyProperty.UnsetValue;
			}

			amount = Math.Round(amount, 2);

			return "$" + amount.ToString();
		}

		public object ConvertBack(Object value, Type targetType,
					Object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}


	[ValueConversion(typeof(ImageSource), typeof(BitmapFrame))]
	class ImageSourceToBitmapFrameConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value == null) return DependencyProperty.UnsetValue;
			ImageSource source = (ImageSource)value;

			// The new frame is decoded from the URI that source.ToString() yields. Freezing makes
			// it read-only and usable from other threads.
			BitmapFrame newFrame = BitmapFrame.Create(new Uri(source.ToString()));
			if(newFrame.CanFreeze) newFrame.Freeze();
			return newFrame;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
