using System;

namespace BelbeTia.Servers
{
	/// <summary>
	/// A server rule that a query asks the master list for, with the type of its values.
	/// </summary>
	public class RuleDescription
	{
		private readonly string name;
		private readonly Type type;

		public RuleDescription(string name, Type type)
		{
			this.name = name;
			this.type = type;
		}

		public string Name
		{
			get { return name; }
		}

		public Type Type
		{
			get { return type; }
		}
	}
}
