/*
 * Carries one Message to event handlers; it is fixed at construction and cannot be replaced.
 */
using System;

namespace BelbeTia.Presence
{
	public class MessageEventArgs : EventArgs
	{
		private readonly Message _message;

		public MessageEventArgs(Message message)
		{
			_message = message;
		}

		public Message Message
		{
			get { return _message; }
		}
	}
}
