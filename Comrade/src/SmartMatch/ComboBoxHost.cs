using System;
using System.Collections.ObjectModel;
using BelbeTia.Services;

namespace Comrade.SmartMatch
{
	/// <summary>
	/// A filter on one of the values the servers have (e.g. the game type); an empty value filters
	/// nothing.
	/// </summary>
	public class ComboBoxHost : GameRuleHost
	{
		private readonly ObservableCollection<KeyValuePair> values = new ObservableCollection<KeyValuePair>();

		public ComboBoxHost(GameRule rule, RuleTranslator translator)
			: base(rule, translator)
		{
		}

		/// <summary>
		/// The values offered, each with its title.
		/// </summary>
		public ObservableCollection<KeyValuePair> Values
		{
			get { return values; }
		}

		public override Type DataType
		{
			get { return typeof(string); }
		}

		public override void AddValue(string value)
		{
			foreach (KeyValuePair pair in values)
			{
				if (pair.Key == value)
					return;
			}
			values.Add(new KeyValuePair(value, Translator.RuleValueTitle("-result", GameRule.Name, value)));
		}
	}
}
