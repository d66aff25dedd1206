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
	}
}
