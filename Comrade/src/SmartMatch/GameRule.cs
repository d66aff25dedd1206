using System;
using System.Xml.Serialization;

namespace Comrade.SmartMatch
{
	/// <summary>
	/// A SmartMatch filter as the rule files (server.query.xml) write it: the control that sets its
	/// value, and the Query that the value ({0}) makes of it for the server list.
	/// </summary>
	public class GameRule
	{
		/// <summary>
		/// The file a rule was read from: Comrade's defaults, the game's file or the user's own.
		/// </summary>
		public enum RuleOrigin
		{
			Comrade,
			GameProfile,
			UserProfile
		}

		public enum ControlType
		{
			CheckBox,
			TriState,
			ListBox,
			ComboBox,
			MyCountry,
			Numeric,
			PlayerCount,
			TextBox
		}

		/// <summary>
		/// The server rule filtered on; "-name" in a file removes that rule.
		/// </summary>
		[XmlAttribute]
		public string Name;

		[XmlAttribute]
		public ControlType Control;

		/// <summary>
		/// The filter, e.g. "gametype = '{0}'"; a check box's applies while it is checked.
		/// </summary>
		[XmlAttribute]
		public string Query;

		[XmlAttribute]
		public string DefaultValue;

		[XmlAttribute]
		public string SelectedValue;

		public GameRule[] Children;

		[XmlIgnore]
		public RuleOrigin Origin;

		/// <summary>
		/// "1", "true" and "yes" are true.
		/// </summary>
		public static bool StringToBool(string value)
		{
			return value == "1" || String.Equals(value, "true", StringComparison.OrdinalIgnoreCase) ||
				String.Equals(value, "yes", StringComparison.OrdinalIgnoreCase);
		}
	}
}
