using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using BelbeTia.Core.Diagnostics;
using BelbeTia.Services;

namespace BelbeTia.Servers
{
	/// <summary>
	/// One query of a game's servers: the master list (appSettings "Servers.MasterList") names the
	/// servers that match the filter, with the asked rules, then each server is asked itself. Update
	/// tells of each step; once Complete the answered servers come first, by ping.
	/// </summary>
	public class QueryResult
	{
		/// <summary>
		/// The longest filter the master list takes.
		/// </summary>
		private const int MaxFilterLength = 512;

		private readonly ServerManager manager;
		private readonly Service service;
		private readonly bool listOnly;
		private List<ServerData> servers = new List<ServerData>();
		private QueryState state = QueryState.Sending;
		private int answered;
		private bool cancelled;
		private ServerQueryEventHandler update;

		/// <summary>
		/// Raised at each step; a handler added once the query is complete is called at once.
		/// </summary>
		public event ServerQueryEventHandler Update
		{
			add
			{
				lock (this)
				{
					update += value;
					if (state != QueryState.Complete || cancelled)
						return;
				}
				value(this, QueryState.Sending, 100);
			}
			remove
			{
				lock (this)
					update -= value;
			}
		}

		/// <param name="rules">the RuleDescriptions whose values the list gives for each server</param>
		/// <param name="hostOrIP">an address: that server alone is asked, without the list</param>
		/// <param name="filter">what the servers' rules must match, e.g. "numplayers &gt; 0 and gametype = 'ctf'"</param>
		/// <param name="userQuery">the filter as the user set it in the search; it is not sent</param>
		/// <param name="listOnly">the list's fields are enough: the servers are not asked themselves</param>
		public QueryResult(ServerManager manager, Service service, ArrayList rules, string hostOrIP, string filter, string userQuery, bool listOnly)
		{
			this.manager = manager;
			this.service = service;
			this.listOnly = listOnly;
			manager.Started(this);

			if (!String.IsNullOrEmpty(hostOrIP))
			{
				servers.Add(manager.GetServerData(service, hostOrIP));
				queryServers();
				return;
			}

			string fields = String.Join(",", rules.Cast<RuleDescription>().Select(rule => rule.Name).ToArray());
			WebClient client = new WebClient();
			client.DownloadStringCompleted += list_DownloadStringCompleted;
			client.DownloadStringAsync(new Uri(ConfigurationSettings.AppSettings["Servers.MasterList"] + "?game=" + Uri.EscapeDataString(service.Scope) +
				"&fields=" + Uri.EscapeDataString(fields) + "&filter=" + Uri.EscapeDataString(filter ?? String.Empty)));
		}

		public static int GetMaxFilterLength(Service service)
		{
			return MaxFilterLength;
		}

		public QueryState State
		{
			get { return state; }
		}

		public int ServerCount
		{
			get { return servers.Count; }
		}

		/// <summary>
		/// The players on all the servers found.
		/// </summary>
		public int ServerPlayerCount
		{
			get
			{
				int count = 0;
				foreach (ServerData data in servers)
				{
					int players;
					if (int.TryParse(data.Rules["numplayers"] as string, out players))
						count += players;
				}
				return count;
			}
		}

		/// <param name="query">ask the server again</param>
		public ServerData GetServer(int index, bool query)
		{
			ServerData data = servers[index];
			if (query)
				manager.SingleServerQuery(data, true);
			return data;
		}

		/// <summary>
		/// The values the servers found have for a rule, each once.
		/// </summary>
		public ArrayList GetRuleValues(string name)
		{
			ArrayList values = new ArrayList();
			foreach (ServerData data in servers)
			{
				object value = data.Rules[name];
				if (value != null && !values.Contains(value))
					values.Add(value);
			}
			return values;
		}

		/// <summary>
		/// Stops the query: no Update follows.
		/// </summary>
		public void Cancel()
		{
			cancelled = true;
			manager.Ended(this);
		}

		/// <summary>
		/// Takes the list ("address\tname=value..." lines); a list that cannot be had gives no servers.
		/// </summary>
		private void list_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
		{
			if (e.Error != null)
				Log.Warning("The server list of " + service.Scope + " could not be had", e.Error);
			else
			{
				foreach (string line in e.Result.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
				{
					string[] fields = line.Split('\t');
					ServerData data = manager.GetServerData(service, fields[0]);
					for (int i = 1; i < fields.Length; i++)
					{
						int j = fields[i].IndexOf('=');
						if (j > 0)
							data.SetRule(fields[i].Substring(0, j), fields[i].Substring(j + 1));
					}
					servers.Add(data);
				}
			}

			if (listOnly || servers.Count == 0)
				complete();
			else
				queryServers();
		}

		private void queryServers()
		{
			foreach (ServerData data in servers.ToArray())
				data.Query(server_Answered);
		}

		private void server_Answered(object sender, EventArgs e)
		{
			int percentDone;
			lock (this)
				percentDone = ++answered * 100 / servers.Count;
			if (percentDone < 100)
				raiseUpdate(QueryState.Sending, percentDone);
			else
			{
				servers = servers.OrderBy(data => data.State == ServerDataState.Complete ? data.Ping : int.MaxValue).ToList();
				complete();
			}
		}

		private void complete()
		{
			ServerQueryEventHandler handler;
			lock (this)
			{
				state = QueryState.Complete;
				handler = update;
			}
			manager.Ended(this);
			if (handler != null && !cancelled)
				handler(this, QueryState.Sending, 100);
		}

		private void raiseUpdate(QueryState oldState, int percentDone)
		{
			ServerQueryEventHandler handler;
			lock (this)
				handler = update;
			if (handler != null && !cancelled)
				handler(this, oldState, percentDone);
		}
	}
}
