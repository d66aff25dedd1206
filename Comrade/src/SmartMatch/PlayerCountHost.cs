/*
 * Combines a number filter for each child rule into one player-count filter. The filter is default
 * only when every child is default. Its query joins the children's queries with " and ". Merging
 * and the default-changed event follow the children by rule name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BelbeTia.Servers;
using BelbeTia.Services;

namespace Comrade.SmartMatch
{
	/// <summary>
	/// The players filter: a number filter for each of its rule's Children (minplayers, maxplayers,
	/// openslots), all of which a server must match.
	/// </summary>
	public class PlayerCountHost : GameRuleHost
	{
		private readonly List<NumericHost> children = new List<NumericHost>();

		public PlayerCountHost(GameRule rule, RuleTranslator translator)
			: base(rule, translator)
		{
			// A rule with no Children gives a filter with no parts.
			foreach (GameRule child in rule.Children ?? new GameRule[0])
			{
				NumericHost host = new NumericHost(child, translator);
				host.IsDefaultValueChanged += child_IsDefaultValueChanged;
				children.Add(host);
			}
		}

		public NumericHost MinPlayers
		{
			// Null when the rule has no child with this name; the same holds for MaxPlayers and
			// OpenSlots.
			get { return find("minplayers"); }
		}

		public NumericHost MaxPlayers
		{
			get { return find("maxplayers"); }
		}

		public NumericHost OpenSlots
		{
			get { return find("openslots"); }
		}

		public override Type DataType
		{
			get { return typeof(int); }
		}

		public override bool IsDefaultValue
		{
			get { return children.All(child => child.IsDefaultValue); }
		}

		public override string QueryString
		{
			get
			{
				string[] parts = children.Select(child => child.QueryString).Where(part => !String.IsNullOrEmpty(part)).ToArray();
				// Empty parts are skipped, so parts A and B give "A and B", and no parts give null
				// rather than an empty string.
				return parts.Length == 0 ? null : String.Join(" and ", parts);
			}
		}

		public override void SetToDefault()
		{
			foreach (NumericHost child in children)
				child.SetToDefault();
		}

		public override void MergeRuleData(GameRule rule)
		{
			foreach (GameRule childRule in rule.Children ?? new GameRule[0])
			{
				// Children are matched by name; a child rule with an unknown name is ignored.
				NumericHost child = find(childRule.Name);
				if (child != null)
					child.MergeRuleData(childRule);
			}
		}

		public override void GetRuleDescription(ArrayList rules)
		{
			// These are the server fields the filter reads, both as integers.
			rules.Add(new RuleDescription("numplayers", typeof(int)));
			rules.Add(new RuleDescription("maxplayers", typeof(int)));
		}

		private NumericHost find(string name)
		{
			return children.FirstOrDefault(child => child.GameRule.Name == name);
		}

		/// <summary>
		/// The filter as a whole changes from or to its default when every other part is default.
		/// </summary>
		private void child_IsDefaultValueChanged(object sender, EventArgs e)
		{
			// The whole filter can change from or to default only when every other child is
			// default. For example, with MaxPlayers already changed, a change to OpenSlots raises
			// nothing, because the filter stays non-default.
			if (children.All(child => child == sender || child.IsDefaultValue))
				OnIsDefaultValueChanged(!IsDefaultValue);
		}
	}
}
