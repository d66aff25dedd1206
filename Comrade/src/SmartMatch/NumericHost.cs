using System;
using BelbeTia.Services;

namespace Comrade.SmartMatch
{
	/// <summary>
	/// A number filter, e.g. "numplayers &gt;= {0}".
	/// </summary>
	public class NumericHost : GameRuleHost
	{
		public NumericHost(GameRule rule, RuleTranslator translator)
			: base(rule, translator)
		{
		}

		/// <summary>
		/// The highest number the control offers.
		/// </summary>
		public int MaxRange { get; set; }

		public override Type DataType
		{
			get { return typeof(int); }
		}
	}
}
