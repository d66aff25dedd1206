namespace BelbeTia.Core
{
	/// <summary>
	/// Small string tests.
	/// </summary>
	public static class Util
	{
		/// <summary>
		/// True for null, empty or all-white-space text.
		/// </summary>
		public static bool IsEmpty(string value)
		{
			return value == null || value.Trim().Length == 0;
		}

		/// <summary>
		/// True when the text is a whole number, e.g. "12" but not "", "x" or "1.5".
		/// </summary>
		public static bool IsNumeric(string value)
		{
			long number;
			return long.TryParse(value, out number);
		}
	}
}
