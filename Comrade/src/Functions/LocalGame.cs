using BelbeTia.Services;

namespace Comrade.Functions
{
	/// <summary>
	/// A game installed on this computer, as a games list shows it.
	/// </summary>
	public class LocalGame
	{
		private readonly Service service;

		public LocalGame(Service service)
		{
			this.service = service;
		}

		public Service Service
		{
			get { return service; }
		}

		/// <summary>
		/// Starts the game as the program launches any game.
		/// </summary>
		public void Launch(XBox.Preferences preference)
		{
			ApplicationState.Instance.LaunchGame(service);
		}
	}
}
