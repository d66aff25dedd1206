namespace BelbeTia.Presence
{
	/// <summary>
	/// A contact of the connected player on another messenger, and the player it belongs to.
	/// </summary>
	public class BuddySyncData
	{
		private readonly int _profileID;
		private readonly string _imService;
		private readonly string _imName;
		private bool _processed;

		public BuddySyncData(int profileID, string imService, string imName)
		{
			_profileID = profileID;
			_imService = imService;
			_imName = imName;
		}

		public int ProfileID
		{
			get { return _profileID; }
		}

		/// <summary>
		/// The messenger the contact is on.
		/// </summary>
		public string IMService
		{
			get { return _imService; }
		}

		/// <summary>
		/// The contact's name on that messenger.
		/// </summary>
		public string IMName
		{
			get { return _imName; }
		}

		/// <summary>
		/// Set once the user has been shown this contact.
		/// </summary>
		public bool Processed
		{
			get { return _processed; }
			set { _processed = value; }
		}
	}
}
