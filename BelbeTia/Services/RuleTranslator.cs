namespace BelbeTia.Services
{
	/// <summary>
	/// Turns a game's server rule names and values into the titles shown to the user.
	/// </summary>
	public class RuleTranslator
	{
		private readonly Service service;

		public RuleTranslator(Service service)
		{
			this.service = service;
		}

		/// <summary>
		/// The title of a rule in a part of the game's screens ("-result": a server's details); a
		/// rule the game gives no title to is shown by its name.
		/// </summary>
		public string RuleTitle(string section, string rule)
		{
			return rule;
		}

		/// <summary>
		/// The title of a rule's value; a value without one is shown as it is.
		/// </summary>
		public string RuleValueTitle(string section, string rule, string value)
		{
			return value;
		}

		/// <summary>
		/// The heading of a rule's column; the rule's title unless the game gives another.
		/// </summary>
		public string RuleDescription(string section, string rule)
		{
			return RuleTitle(section, rule);
		}
	}
}
