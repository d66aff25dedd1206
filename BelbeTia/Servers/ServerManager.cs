using System.Collections;
using System.Collections.Generic;
using BelbeTia.Services;

namespace BelbeTia.Servers
{
	/// <summary>
	/// Queries the games' servers: lists of servers, single servers and the redial list. A server
	/// is one ServerData for as long as the manager is not reset.
	/// </summary>
	public class ServerManager
	{
		private readonly Dictionary<string, ServerData> servers = new Dictionary<string, ServerData>();
		private readonly List<QueryResult> queries = new List<QueryResult>();
		private readonly RedialList redial;

		public ServerManager()
		{
			redial = new RedialList(this);
		}

		/// <summary>
		/// The servers asked again and again until a place opens on them.
		/// </summary>
		public RedialList Redial
		{
			get { return redial; }
		}

		/// <summary>
		/// Starts a query of the service's servers (see QueryResult).
		/// </summary>
		public QueryResult ServerQuery(Service service, ArrayList rules, string hostOrIP, string filter, string userQuery, bool listOnly)
		{
			return new QueryResult(this, service, rules, hostOrIP, filter, userQuery, listOnly);
		}

		/// <summary>
		/// The server at that address; it is asked when it has not answered yet, or when forceUpdate.
		/// </summary>
		public ServerData SingleServerQuery(Service service, string joinIPAndPort, bool forceUpdate)
		{
			return SingleServerQuery(GetServerData(service, joinIPAndPort), forceUpdate);
		}

		public ServerData SingleServerQuery(ServerData serverData, bool forceUpdate)
		{
			if (forceUpdate || serverData.State == ServerDataState.Listed)
				serverData.Query(null);
			return serverData;
		}

		/// <summary>
		/// True when the service's servers can be listed.
		/// </summary>
		public bool ServiceDataReady(Service service)
		{
			return service.IsSmartMatchCapable;
		}

		/// <summary>
		/// Stops the running queries and forgets the servers (before a game takes the network).
		/// </summary>
		public void Reset()
		{
			foreach (QueryResult query in queries.ToArray())
				query.Cancel();
			lock (servers)
				servers.Clear();
		}

		internal ServerData GetServerData(Service service, string joinIPAndPort)
		{
			string key = service.UniqueName + " " + joinIPAndPort;
			ServerData data;
			lock (servers)
			{
				if (!servers.TryGetValue(key, out data))
					servers[key] = data = new ServerData(service, joinIPAndPort);
			}
			return data;
		}

		internal void Started(QueryResult query)
		{
			lock (queries)
				queries.Add(query);
		}

		internal void Ended(QueryResult query)
		{
			lock (queries)
				queries.Remove(query);
		}
	}
}
