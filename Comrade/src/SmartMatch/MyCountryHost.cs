using System;
using System.Globalization;
using BelbeTia.Services;

namespace Comrade.SmartMatch
{
	/// <summary>
	/// "Servers in my country": while on, the user's country code goes into its query.
	/// </summary>
	public class MyCountryHost : GameRuleHost
	{
		public MyCountryHost(GameRule rule, RuleTranslator translator)
			: base(rule, translator)
		{
		}

		public override Type DataType
		{
			get { return typeof(string); }
		}

		public override string QueryString
		{
			get { return GameRule.StringToBool(UserValue) ? String.Format(GameRule.Query, RegionInfo.CurrentRegion.TwoLetterISORegionName) : null; }
		}
	}
}
