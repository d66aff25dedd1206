namespace Comrade.Reactions
{
	/// <summary>
	/// The alert of a chat message. The notices list counts repeated messages (one notice per
	/// sender, the data) in Count. The message itself is the part of the state that raises it.
	/// </summary>
	public abstract class MessageNotice : NoticeBase
	{
		private int _count = 1;

		protected MessageNotice(object data)
			: base("Message", false, data)
		{
		}

		/// <summary>
		/// The sender's profile.
		/// </summary>
		public BelbeTia.Presence.Profile Profile { get; protected set; }

		public int Count
		{
			get { return _count; }
			set
			{
				if (_count == value) return;
				_count = value;
				OnPropertyChanged("Count");
			}
		}
	}
}
