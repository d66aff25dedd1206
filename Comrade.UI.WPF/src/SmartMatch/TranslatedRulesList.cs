using System.Collections;
using System.Collections.ObjectModel;
using BelbeTia.Servers;
using BelbeTia.Services;

namespace Comrade.UI.WPF.SmartMatch
{
	public class TranslatedRulesList : ObservableCollection<TranslatedRule>
	{
		private DictionaryHash rulesHash;
		/* We have a genericized version of RuleTranslator because not all games are training-campaign games.*/
		private RuleTranslator ruleTranslator;
		public RuleTranslator RuleTranslator { set { ruleTranslator = value; } }

		public DictionaryHash RulesHash
		{
			set
			{
				rulesHash = value;
				// Only this setter rebuilds the list. Assigning RuleTranslator later leaves the
				// existing entries untranslated, so set the translator first.
				updateTranslations();
			}
		}

		private void updateTranslations()
		{
			// Every assignment replaces the whole list, and assigning null leaves it empty.
			this.Clear();
			if (rulesHash == null)
				return;

			/* If we have a rulesHash AND a ruleTranslator, we add the
			 * translated rules to the ObservableCollection. If we don't
			 * have a ruleTranslator, then we just move the hash to the
			 * Collection.
			 */
			foreach (DictionaryEntry de in rulesHash)
			{
				if (ruleTranslator != null)
				{
					// Rules without a value are left out, translated or not.
					if (de.Value == null)
					{
						continue;
					}

					string val = de.Value.ToString();

					this.Add(new TranslatedRule(ruleTranslator.RuleTitle("-result", de.Key.ToString()),
			   ruleTranslator.RuleValueTitle("-result", de.Key.ToString(), val)));
				}
				else if (de.Value != null)
				{
					this.Add(new TranslatedRule(de.Key.ToString(), de.Value.ToString()));
				}
			}
		}
	}
}
