namespace Comrade
{
	/// <summary>
	/// A group the user made and names; its buddies are kept for him between runs.
	/// </summary>
	public class UserBuddyGroup : Group
	{
	}
}
