using System;
using System.Collections;
using System.ComponentModel;
using BelbeTia.Servers;
using BelbeTia.Services;

namespace Comrade.SmartMatch
{
	/// <summary>
	/// Holds one SmartMatch filter (its GameRule) for the search: its value, whether that is the
	/// default, and the part of the query it makes.
	/// </summary>
	public abstract class GameRuleHost : INotifyPropertyChanged
	{
		/// <summary>
		/// Separates the values of a filter that takes several.
		/// </summary>
		public static string Delimiter = ";";

		private readonly GameRule gameRule;
		private readonly RuleTranslator translator;

		/// <summary>
		/// Raised when the value becomes the default or stops being it.
		/// </summary>
		public event EventHandler IsDefaultValueChanged;

		/// <summary>
		/// Raised for UserValue when a value is set, so the filter's control shows it.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		protected GameRuleHost(GameRule rule, RuleTranslator translator)
		{
			gameRule = rule;
			this.translator = translator;
			if (rule.SelectedValue == null)
				rule.SelectedValue = rule.DefaultValue;
		}

		public GameRule GameRule
		{
			get { return gameRule; }
		}

		protected RuleTranslator Translator
		{
			get { return translator; }
		}

		/// <summary>
		/// The rule's title, as the filters show it.
		/// </summary>
		public string Title
		{
			get { return translator.RuleTitle("-result", gameRule.Name); }
		}

		/// <summary>
		/// The type of the rule's values on the servers.
		/// </summary>
		public abstract Type DataType { get; }

		public string DefaultValue
		{
			get { return gameRule.DefaultValue; }
			set { setValue(() => gameRule.DefaultValue = value); }
		}

		/// <summary>
		/// The value the user chose.
		/// </summary>
		public string UserValue
		{
			get { return gameRule.SelectedValue; }
			set { setValue(() => gameRule.SelectedValue = value); }
		}

		public virtual bool IsDefaultValue
		{
			get { return (gameRule.SelectedValue ?? String.Empty) == (gameRule.DefaultValue ?? String.Empty); }
		}

		/// <summary>
		/// The part of the server list's filter this rule makes, or null when it filters nothing.
		/// </summary>
		public virtual string QueryString
		{
			get
			{
				if (String.IsNullOrEmpty(gameRule.Query) || String.IsNullOrEmpty(gameRule.SelectedValue))
					return null;
				return String.Format(gameRule.Query, gameRule.SelectedValue);
			}
		}

		public virtual void SetToDefault()
		{
			UserValue = DefaultValue;
		}

		/// <summary>
		/// Takes a later file's rule of the same name: the user's file gives only the chosen value,
		/// the others may give a new query and default (which then is the value).
		/// </summary>
		public virtual void MergeRuleData(GameRule rule)
		{
			setValue(() =>
			{
				if (rule.Origin != GameRule.RuleOrigin.UserProfile)
				{
					gameRule.Query = rule.Query ?? gameRule.Query;
					gameRule.DefaultValue = rule.DefaultValue ?? gameRule.DefaultValue;
					gameRule.SelectedValue = gameRule.DefaultValue;
				}
				gameRule.SelectedValue = rule.SelectedValue ?? gameRule.SelectedValue;
			});
		}

		/// <summary>
		/// Adds a value the servers have to the values offered (list filters).
		/// </summary>
		public virtual void AddValue(string value)
		{
		}

		/// <summary>
		/// Adds the server rules this filter needs from the server list.
		/// </summary>
		public virtual void GetRuleDescription(ArrayList rules)
		{
			rules.Add(new RuleDescription(gameRule.Name, DataType));
		}

		/// <summary>
		/// Changes the value, tells whether it became or stopped being the default, and announces it.
		/// </summary>
		protected void setValue(Action change)
		{
			bool wasDefault = IsDefaultValue;
			change();
			OnIsDefaultValueChanged(wasDefault);
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs("UserValue"));
		}

		protected void OnIsDefaultValueChanged(bool wasDefault)
		{
			if (wasDefault != IsDefaultValue && IsDefaultValueChanged != null)
				IsDefaultValueChanged(this, EventArgs.Empty);
		}
	}
}
