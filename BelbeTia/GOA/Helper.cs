using System.Text.RegularExpressions;

namespace BelbeTia.GOA
{
	/// <summary>
	/// Checks of what a player types as an account name.
	/// </summary>
	public static class Helper
	{
		private static readonly Regex _uniqueNick = new Regex(@"^[A-Za-z][A-Za-z0-9_\-\.]{2,19}$");
		private static readonly Regex _email = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

		/// <summary>
		/// A unique nick is 3 to 20 letters, digits, '_', '-' or '.', and starts with a letter.
		/// </summary>
		public static bool IsValidUniqueNick(string nick)
		{
			return nick != null && _uniqueNick.IsMatch(nick);
		}

		public static bool IsValidEmail(string email)
		{
			return email != null && _email.IsMatch(email);
		}
	}
}
