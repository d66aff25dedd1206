using BelbeTia.Presence;

namespace Comrade.Reactions
{
	/// <summary>
	/// The alert of a player's request to become a buddy (one per player); acting on it lets the
	/// user accept or deny.
	/// </summary>
	public class BuddyRequestNotice : NoticeBase
	{
		private readonly Message _request;
		private readonly Profile _from;

		public BuddyRequestNotice(Message request, Profile from)
			: base("Comrade Request", false, request.From)
		{
			_request = request;
			_from = from;
		}

		public override string Title
		{
			get { return "Comrade Request"; }
		}

		public override string Details
		{
			get { return _request.Text; }
		}

		public override string Description
		{
			get { return _from.UniqueNick + " wants to be your comrade"; }
		}

		public override void Notice()
		{
			UIEvents.OnShowBuddyAuthorization(_request, true);
		}
	}
}
