using Comrade.Reactions;

namespace Comrade
{
	/// <summary>
	/// The signed-in player's options for one game.
	/// </summary>
	public class ProfileServiceOptions
	{
		private NoticeRecord _patchNotice = new NoticeRecord();

		public ProfileServiceOptions()
		{
			AutoPatch = true;
		}

		/// <summary>
		/// The unique name of the game's service.
		/// </summary>
		public string UniqueName { get; set; }

		/// <summary>
		/// The game's patches download by themselves.
		/// </summary>
		public bool AutoPatch { get; set; }

		/// <summary>
		/// The game's last SmartMatch filter that found servers; auto-join searches with it.
		/// </summary>
		public string LastQueryString { get; set; }

		/// <summary>
		/// What the player did with the game's patch notice (Data: the patch's version).
		/// </summary>
		public NoticeRecord PatchNotice
		{
			get { return _patchNotice; }
			set { _patchNotice = value; }
		}
	}
}
