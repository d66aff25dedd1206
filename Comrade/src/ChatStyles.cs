using System.Drawing;

namespace Comrade
{
	/// <summary>
	/// The look of the chat windows when they do not take the skin's: a style for each kind of text
	/// and the backgrounds of the messages and of the input box.
	/// </summary>
	public class ChatStyles
	{
		public ChatStyles()
		{
			OutputBackColor = InputBackColor = Color.White;
			AppMessage = Style(FontStyle.Italic, Color.Gray);
			BuddyName = Style(FontStyle.Bold, Color.Firebrick);
			BuddyTime = Style(FontStyle.Regular, Color.Gray);
			BuddyText = Style(FontStyle.Regular, Color.Black);
			MyName = Style(FontStyle.Bold, Color.RoyalBlue);
			MyTime = Style(FontStyle.Regular, Color.Gray);
			MyText = Style(FontStyle.Regular, Color.Black);
			HyperLink = Style(FontStyle.Underline, Color.Blue);
			InputText = Style(FontStyle.Regular, Color.Black);
		}

		public RichStyle AppMessage { get; set; }

		public RichStyle BuddyName { get; set; }

		public RichStyle BuddyTime { get; set; }

		public RichStyle BuddyText { get; set; }

		public RichStyle MyName { get; set; }

		public RichStyle MyTime { get; set; }

		public RichStyle MyText { get; set; }

		public RichStyle HyperLink { get; set; }

		public RichStyle InputText { get; set; }

		public Color OutputBackColor { get; set; }

		public Color InputBackColor { get; set; }

		private RichStyle Style(FontStyle fontStyle, Color foreColor)
		{
			return new RichStyle(new Font(FontFamily.GenericSansSerif, 9, fontStyle), foreColor, OutputBackColor);
		}
	}
}
