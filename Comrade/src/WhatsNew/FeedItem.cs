namespace Comrade.WhatsNew
{
	/// <summary>
	/// One news item of the feed.
	/// </summary>
	public class FeedItem
	{
		public FeedItem(int originalIndex, string id, string template)
		{
			OriginalIndex = originalIndex;
			ID = id;
			Template = template;
		}

		/// <summary>
		/// Its place in the feed, counted from 0.
		/// </summary>
		public int OriginalIndex { get; private set; }

		public string ID { get; private set; }

		/// <summary>
		/// The address of the page that shows it.
		/// </summary>
		public string Template { get; private set; }
	}
}
