/*
 * A plain mutable holder that pairs a rule string with a value string, both set by the
 * constructor.
 */
namespace Comrade.UI.WPF.SmartMatch
{
	public class TranslatedRule
	{
		private string rule;
		public string Rule
		{
			get { return rule; }
			set { rule = value; }
		}
		private string value;
		public string Value
		{
			get { return value; }
			set { this.value = value; }
		}
		public TranslatedRule(string rule, string value)
		{
			this.rule = rule;
			this.value = value;
		}
	}
}
