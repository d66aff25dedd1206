using BelbeTia.Presence;

namespace Comrade.Reactions
{
	/// <summary>
	/// The alert of a chat message from a player; acting on it opens the chat with him.
	/// </summary>
	public class GpMessageNotice : MessageNotice
	{
		private readonly Message _message;

		public GpMessageNotice(Message message, Profile from)
			: base(message.From)
		{
			_message = message;
			Profile = from;
		}

		public override string Title
		{
			get { return "New Message"; }
		}

		public override string Details
		{
			get { return _message.Text; }
		}

		public override string Description
		{
			get { return Profile.UniqueNick + ": " + _message.Text; }
		}

		public override void Notice()
		{
			ApplicationState.Instance.CreateGpSession(_message.From);
		}
	}
}
