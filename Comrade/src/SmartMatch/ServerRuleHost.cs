using BelbeTia.Services;

namespace Comrade.SmartMatch
{
	/// <summary>
	/// One rule of a server as its details show it: the rule's title and the server's value.
	/// </summary>
	public class ServerRuleHost
	{
		private readonly Service service;
		private readonly string key;
		private readonly string value;

		public ServerRuleHost(Service service, string key, string value)
		{
			this.service = service;
			this.key = key;
			this.value = value;
		}

		public Service Service
		{
			get { return service; }
		}

		public string Key
		{
			get { return key; }
		}

		public string Value
		{
			get { return value; }
		}

		public string Title
		{
			get { return service.RuleTranslator.RuleTitle("-result", key); }
		}

		/// <summary>
		/// Shown only when the server has the rule.
		/// </summary>
		public bool IsVisible
		{
			get { return value != null; }
		}
	}
}
