/*
 * Two IComparer orderings for ServerInfo lists: one puts the most recently played servers first,
 * the other the lowest ping first. Both break ties by name and push entries that are not
 * ServerInfo, or lack the needed data, toward the end.
 */
using System;
using System.Collections;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Media.Animation;
using Comrade.SmartMatch;

namespace Comrade.UI.WPF.SmartMatch
{
	public class LastPlayedSort : IComparer
	{
		public int Compare(object x, object y)
		{
			ServerInfo info1 = x as ServerInfo;
			ServerInfo info2 = y as ServerInfo;
			if (info1 == null) return 1;
			if (info2 == null) return -1;
			// Servers with no Recent record go after played ones.
			if (info1.Recent == null && info2.Recent == null) return 0;
			if (info1.Recent == null) return 1;
			if (info2.Recent == null) return -1;

			// Arguments are swapped so a newer LastPlayed sorts first.
			int i = DateTime.Compare(info2.Recent.LastPlayed, info1.Recent.LastPlayed);

			return (i != 0) ? i : String.Compare(info1.Name, info2.Name);
		}
	}

	public class PingSort : IComparer
	{
		public int Compare(object x, object y)
		{
			ServerInfo info1 = x as ServerInfo;
			ServerInfo info2 = y as ServerInfo;
			// Entries with no ServerData sort after those with a ping; two such count equal.
			if ((info1 == null) || (info1.ServerData == null)) return ((info2 == null) || (info2.ServerData == null)) ? 0 : 1;
			if ((info2 == null) || (info2.ServerData == null)) return -1;

			// Ascending, so a ping of 20 precedes 85.
			int i = info1.ServerData.Ping.CompareTo(info2.ServerData.Ping);

			return (i != 0) ? i : String.Compare(info1.Name, info2.Name);
		}
	}
}
