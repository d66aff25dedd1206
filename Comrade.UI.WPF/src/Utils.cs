/*
 * GetService finds the Service behind a UI item: a Service returns itself and a DigitalItem yields
 * its ServiceItem's Service. Null, other types or a missing ServiceItem give null.
 */
using System.Windows;
using System.Windows.Controls;
using BelbeTia.Core;
using BelbeTia.Services;
using Comrade.DigitalLibrary;

namespace Comrade.UI.WPF
{
	public class Utils
	{
		public static Service GetService(object o)
		{
			if(o == null)
				return null;
			if(o is Service)
				return (Service)o;
			if(o is DigitalItem)
			{
				DigitalItem digitalItem = (DigitalItem)o;
				if(digitalItem.ServiceItem == null)
					return null;
				return digitalItem.ServiceItem.Service;
			}
			return null;
		}
	}
}
