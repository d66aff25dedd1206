using System;
using System.ComponentModel;
using System.Net;
using System.Text;
using System.Threading;

namespace BelbeTia.Core.Diagnostics
{
	/// <summary>
	/// Counts what the user does: each page and action is sent in the background to Server as
	/// "?version=V&amp;source=S&amp;action=A&amp;name=value...". Nothing is sent while Server is not set.
	/// </summary>
	public static class Metrics
	{
		public static string Server;

		public static int Version;

		/// <summary>The program's UI thread (set at start-up).</summary>
		public static ISynchronizeInvoke SynchronizationObject;

		/// <summary>
		/// <paramref name="values"/> are name, value pairs.
		/// </summary>
		public static void TrackAction(string source, string action, params string[] values)
		{
			Send("source", source, "action", action, values);
		}

		public static void TrackPage(string page, params string[] values)
		{
			Send("page", page, null, null, values);
		}

		private static void Send(string name1, string value1, string name2, string value2, string[] values)
		{
			if (string.IsNullOrEmpty(Server))
				return;
			StringBuilder url = new StringBuilder(Server).Append("?version=").Append(Version);
			Add(url, name1, value1);
			Add(url, name2, value2);
			for (int i = 0; i + 1 < values.Length; i += 2)
				Add(url, values[i], values[i + 1]);
			ThreadPool.QueueUserWorkItem(delegate
			{
				try
				{
					using (WebClient client = new WebClient())
						client.DownloadString(url.ToString());
				}
				catch (Exception ex)
				{
					Log.Verbose("Metrics not sent: " + ex.Message);
				}
			});
		}

		private static void Add(StringBuilder url, string name, string value)
		{
			if (name != null && value != null)
				url.Append('&').Append(Uri.EscapeDataString(name)).Append('=').Append(Uri.EscapeDataString(value));
		}
	}
}
