using System;
using System.Globalization;
using System.Windows.Data;
using BelbeTia.Servers;

namespace Comrade.UI.WPF.SmartMatch
{
	/// <summary>
	///     Multi-value converter to check the redial state of a server info object.
	/// </summary>
	public class ServerDataToRedialStateConverter : IMultiValueConverter
	{
		/// <summary>
		/// Returns true only when ServerRedial is set. A null result leaves the toggle unchecked
		/// when no ServerData arrives.
		/// </summary>
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// Values can contain multiple ServerData objects, so we need to go looking for one.
			ServerData info = null;
			foreach (var value in values)
			{
				if (value is ServerData)
				{
					// Grab this and bail.
					info = (ServerData) value;
					break;
				}
			}

			// missing info, return null.
			if (info == null)
			{
				return null;
			}

			if (info.ServerRedial)
			{
				return true;
			}

			// These checks return false like the fallthrough, so they do not change the result.
			if (info.Rules.Contains("maxplayers") && info.OpenSlots() <= 2)
			{
				return false;
			}

			if (info.State == ServerDataState.Buggy)
			{
				return false;
			}

			return false;
		}

		/// <summary>
		/// The binding is OneWay, so the button never writes back through here.
		/// </summary>
		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
