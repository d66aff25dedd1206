using System;

namespace BelbeTia.Presence
{
	/// <summary>
	/// A chat message, or the text of a buddy request, between two profiles.
	/// </summary>
	public class Message
	{
		private readonly int _from;
		private readonly int _to;
		private readonly string _text;
		private readonly DateTime _time;
		private bool _read;

		public Message(int from, int to, string text, DateTime time)
		{
			_from = from;
			_to = to;
			_text = text;
			_time = time;
		}

		public int From
		{
			get { return _from; }
		}

		public int To
		{
			get { return _to; }
		}

		public string Text
		{
			get { return _text; }
		}

		public DateTime Time
		{
			get { return _time; }
		}

		/// <summary>
		/// Set once the user has seen the message.
		/// </summary>
		public bool Read
		{
			get { return _read; }
			set { _read = value; }
		}
	}
}
