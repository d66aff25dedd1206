using BelbeTia.Services;

namespace Comrade.Functions
{
	/// <summary>
	/// A game sold in the shops, which a games list offers whether or not it is installed.
	/// </summary>
	public class RetailGame : LocalGame
	{
		public RetailGame(Service service)
			: base(service)
		{
		}

		public bool IsInstalled
		{
			get { return Service.Installed; }
		}
	}
}
