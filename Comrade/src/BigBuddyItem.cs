namespace Comrade
{
	/// <summary>
	/// An ambassador in the ambassadors' group.
	/// </summary>
	public class BigBuddyItem : BuddyItem
	{
	}
}
