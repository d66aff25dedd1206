namespace Comrade
{
	/// <summary>
	/// Where and how big the chat window with one buddy was; -1 for the window's own.
	/// </summary>
	public class ProfileBuddyOptions
	{
		public ProfileBuddyOptions()
		{
			ChatLocationX = ChatLocationY = ChatSizeW = ChatSizeH = ChatSplitterPos = -1;
		}

		/// <summary>The buddy's profile ID.</summary>
		public int ID { get; set; }

		public int ChatLocationX { get; set; }

		public int ChatLocationY { get; set; }

		public int ChatSizeW { get; set; }

		public int ChatSizeH { get; set; }

		/// <summary>The height of the chat's input box.</summary>
		public int ChatSplitterPos { get; set; }
	}
}
