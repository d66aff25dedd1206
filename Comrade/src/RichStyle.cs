using System.Drawing;

namespace Comrade
{
	/// <summary>
	/// The font and colours of one kind of chat text.
	/// </summary>
	public class RichStyle
	{
		public RichStyle(Font font, Color foreColor, Color backColor)
		{
			Font = font;
			ForeColor = foreColor;
			BackColor = backColor;
		}

		public Font Font { get; set; }

		public Color ForeColor { get; set; }

		public Color BackColor { get; set; }
	}
}
