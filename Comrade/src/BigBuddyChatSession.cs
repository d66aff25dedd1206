namespace Comrade
{
	/// <summary>
	/// A chat with an ambassador who is not a buddy.
	/// </summary>
	public class BigBuddyChatSession : GpChatSession
	{
	}
}
