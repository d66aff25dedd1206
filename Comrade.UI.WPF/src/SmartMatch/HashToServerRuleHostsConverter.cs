/*
 * Combines the bound values into one server-rule hosts object. The loop finds the hosts and the
 * server info by type, whatever their order in the binding, then attaches the info to the hosts
 * and returns that same hosts object.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Comrade.UI.WPF.SmartMatch
{
    public class HashToServerRuleHostsConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            Comrade.SmartMatch.ServerRuleHosts hosts = null;
            Comrade.SmartMatch.ServerInfo info = null;
            foreach (var o in values)
            {
                if (o is Comrade.SmartMatch.ServerRuleHosts) hosts = (Comrade.SmartMatch.ServerRuleHosts)o;
                else if (o is Comrade.SmartMatch.ServerInfo) info = (Comrade.SmartMatch.ServerInfo)o;
            }

            // If either value has not arrived yet, the result is null, so the target gets nothing
            // until both bindings have produced an object.
            if (hosts == null || info == null) return null;
            // The hosts object is a reference type, so this changes the bound instance itself
            // rather than a copy.
            hosts.ServerInfo = info;
            return hosts;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
