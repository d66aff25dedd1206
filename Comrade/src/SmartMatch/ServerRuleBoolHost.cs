using BelbeTia.Services;

namespace Comrade.SmartMatch
{
	/// <summary>
	/// A server rule that is on or off, shown as a check.
	/// </summary>
	public class ServerRuleBoolHost : ServerRuleHost
	{
		public ServerRuleBoolHost(Service service, string key, string value)
			: base(service, key, value)
		{
		}
	}
}
