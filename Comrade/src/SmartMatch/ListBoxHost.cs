using System;
using BelbeTia.Services;

namespace Comrade.SmartMatch
{
	/// <summary>
	/// A filter on several of the values the servers have (separated by Delimiter): a server with
	/// any of them matches.
	/// </summary>
	public class ListBoxHost : ComboBoxHost
	{
		public ListBoxHost(GameRule rule, RuleTranslator translator)
			: base(rule, translator)
		{
		}

		public override string QueryString
		{
			get
			{
				if (String.IsNullOrEmpty(GameRule.Query) || String.IsNullOrEmpty(UserValue))
					return null;
				string[] values = UserValue.Split(Delimiter.ToCharArray());
				for (int i = 0; i < values.Length; i++)
					values[i] = String.Format(GameRule.Query, values[i]);
				return "(" + String.Join(" or ", values) + ")";
			}
		}
	}
}
