using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Net;
using BelbeTia.Services;

namespace BelbeTia.Servers
{
	/// <summary>
	/// One game server of a service: its rules, players and ping as it last answered (appSettings
	/// "Servers.Query" asks it). Changes are told through PropertyChanged.
	/// </summary>
	public class ServerData : INotifyPropertyChanged
	{
		/// <summary>
		/// The ping of a server that has not answered.
		/// </summary>
		public const int NoPing = 65534;

		private readonly Service service;
		private readonly string joinIPAndPort;
		private DictionaryHash rules = new DictionaryHash();
		private List<PlayerData> players = new List<PlayerData>();
		private ServerDataState state = ServerDataState.Listed;
		private int ping = NoPing;
		private bool serverRedial;
		private EventHandler answered;

		public event PropertyChangedEventHandler PropertyChanged;

		public ServerData(Service service, string joinIPAndPort)
		{
			this.service = service;
			this.joinIPAndPort = joinIPAndPort;
		}

		public Service Service
		{
			get { return service; }
		}

		/// <summary>
		/// The "ip:port" a game joins.
		/// </summary>
		public string JoinIPAndPort
		{
			get { return joinIPAndPort; }
		}

		/// <summary>
		/// The server's "hostname" rule, or null while it is not known.
		/// </summary>
		public string ServerName
		{
			get { return rules["hostname"] as string; }
		}

		public DictionaryHash Rules
		{
			get { return rules; }
		}

		public List<PlayerData> Players
		{
			get { return players; }
		}

		public ServerDataState State
		{
			get { return state; }
		}

		/// <summary>
		/// The time in milliseconds the server took to answer, NoPing until it has.
		/// </summary>
		public int Ping
		{
			get { return ping; }
		}

		/// <summary>
		/// Set while the server is on the redial list.
		/// </summary>
		public bool ServerRedial
		{
			get { return serverRedial; }
			set
			{
				if (serverRedial == value)
					return;
				serverRedial = value;
				OnPropertyChanged("ServerRedial");
			}
		}

		/// <summary>
		/// The free places: maxplayers less numplayers (0 while they are not known).
		/// </summary>
		public int OpenSlots()
		{
			int max, count;
			if (!int.TryParse(rules["maxplayers"] as string, out max) || !int.TryParse(rules["numplayers"] as string, out count))
				return 0;
			return max - count;
		}

		/// <summary>
		/// Asks the server for its rules and players; whenDone is called once it has answered or
		/// failed. A query already under way is not sent again.
		/// </summary>
		internal void Query(EventHandler whenDone)
		{
			bool sent;
			lock (this)
			{
				sent = answered != null;
				answered += whenDone ?? delegate { };
			}
			if (sent)
				return;

			WebClient client = new WebClient();
			Stopwatch watch = Stopwatch.StartNew();
			client.DownloadStringCompleted += (sender, e) => update(e.Error == null ? e.Result : null, (int)watch.ElapsedMilliseconds);
			client.DownloadStringAsync(new Uri(ConfigurationSettings.AppSettings["Servers.Query"] + "?address=" + Uri.EscapeDataString(joinIPAndPort)));
		}

		/// <summary>
		/// Takes the fields the master list gave for this server.
		/// </summary>
		internal void SetRule(string name, string value)
		{
			rules[name] = value;
		}

		/// <summary>
		/// Takes the server's answer ("name=value" lines, "player=name;key=value..." per player), or
		/// marks it dead when there is none.
		/// </summary>
		private void update(string answer, int time)
		{
			if (answer == null)
			{
				state = ServerDataState.Dead;
				ping = NoPing;
			}
			else
			{
				DictionaryHash newRules = new DictionaryHash();
				List<PlayerData> newPlayers = new List<PlayerData>();
				foreach (string line in answer.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
				{
					string[] fields = line.Split(';');
					int i = fields[0].IndexOf('=');
					if (i < 0)
						continue;
					if (fields[0].StartsWith("player="))
					{
						PlayerData player = new PlayerData(fields[0].Substring(i + 1));
						for (int f = 1; f < fields.Length; f++)
						{
							int j = fields[f].IndexOf('=');
							if (j > 0)
								player.PlayerInfo[fields[f].Substring(0, j)] = fields[f].Substring(j + 1);
						}
						newPlayers.Add(player);
					}
					else
						newRules[line.Substring(0, i)] = line.Substring(i + 1);
				}
				rules = newRules;
				players = newPlayers;
				state = ServerDataState.Complete;
				ping = time;
			}

			EventHandler done;
			lock (this)
			{
				done = answered;
				answered = null;
			}
			OnPropertyChanged("Rules");
			OnPropertyChanged("Players");
			OnPropertyChanged("Ping");
			OnPropertyChanged("State");
			done(this, EventArgs.Empty);
		}

		protected void OnPropertyChanged(string property)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(property));
		}
	}
}
