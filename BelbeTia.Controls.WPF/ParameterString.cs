using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace BelbeTia.Controls.WPF
{
	/// <summary>
	/// Fills the parameters of a URL template: each {NAME} in it (the name as SetParam gives it,
	/// in any case) becomes that parameter's value, escaped for a URL. Names that were not set
	/// stay as they are.
	/// </summary>
	public class ParameterString
	{
		private Dictionary<string, string> parameters = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public void SetParam(string name, string value)
		{
			parameters[name] = value;
		}

		public string Execute(string template)
		{
			return Regex.Replace(template, @"\{(\w+)\}", delegate(Match match)
			{
				string value;
				if (!parameters.TryGetValue(match.Groups[1].Value, out value))
					return match.Value;
				return Uri.EscapeDataString(value ?? string.Empty);
			});
		}
	}
}
