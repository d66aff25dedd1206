namespace Comrade.SmartMatch
{
	/// <summary>
	/// A value a list filter offers: the rule's value (Key) and the title shown for it (Value).
	/// </summary>
	public class KeyValuePair
	{
		private readonly string key;
		private readonly string value;

		public KeyValuePair(string key, string value)
		{
			this.key = key;
			this.value = value;
		}

		public string Key
		{
			get { return key; }
		}

		public string Value
		{
			get { return value; }
		}

		public override string ToString()
		{
			return value;
		}
	}
}
