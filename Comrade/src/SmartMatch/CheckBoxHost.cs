using System;
using BelbeTia.Services;

namespace Comrade.SmartMatch
{
	/// <summary>
	/// A filter that is on or off ("1" or "0"); its query applies while it is on.
	/// </summary>
	public class CheckBoxHost : GameRuleHost
	{
		public CheckBoxHost(GameRule rule, RuleTranslator translator)
			: base(rule, translator)
		{
		}

		public override Type DataType
		{
			get { return typeof(bool); }
		}

		public override string QueryString
		{
			get { return GameRule.StringToBool(UserValue) ? GameRule.Query : null; }
		}
	}
}
