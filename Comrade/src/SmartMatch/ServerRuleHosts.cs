/*
 * Builds one host for each rule description from the chosen server's rule values. Setting either
 * property rebuilds the whole list. The list stays empty without a server or its ServerData.
 */
using System.Collections;
using System.Collections.ObjectModel;
using BelbeTia.Servers;

namespace Comrade.SmartMatch
{
	/// <summary>
	/// The rules the search filters on, as the server of ServerInfo has them.
	/// </summary>
	public class ServerRuleHosts : ObservableCollection<ServerRuleHost>
	{
		private ArrayList ruleDescriptions = new ArrayList();
		private ServerInfo serverInfo;

		public ArrayList RuleDescriptions
		{
			get { return ruleDescriptions; }
			set
			{
				ruleDescriptions = value;
				update();
			}
		}

		public ServerInfo ServerInfo
		{
			get { return serverInfo; }
			set
			{
				serverInfo = value;
				update();
			}
		}

		private void update()
		{
			Clear();
			if (serverInfo == null || serverInfo.ServerData == null)
				return;
			foreach (RuleDescription rule in ruleDescriptions)
			{
				// A rule the server lacks, or one whose value is not a string, gives a null value.
				string value = serverInfo.ServerData.Rules[rule.Name] as string;
				// Boolean rules get ServerRuleBoolHost; all others get the plain ServerRuleHost.
				Add(rule.Type == typeof(bool) ? new ServerRuleBoolHost(serverInfo.Service, rule.Name, value) : new ServerRuleHost(serverInfo.Service, rule.Name, value));
			}
		}
	}
}
