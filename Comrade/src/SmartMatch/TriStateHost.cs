using System;
using BelbeTia.Services;

namespace Comrade.SmartMatch
{
	/// <summary>
	/// A yes / no / either filter: "1" or "0" goes into its query, an empty value filters nothing.
	/// </summary>
	public class TriStateHost : GameRuleHost
	{
		public TriStateHost(GameRule rule, RuleTranslator translator)
			: base(rule, translator)
		{
		}

		public override Type DataType
		{
			get { return typeof(bool); }
		}
	}
}
