namespace Comrade.Properties
{
	/// <summary>
	/// The texts of the buddy list.
	/// </summary>
	internal static class Resources
	{
		internal const string AllGroupName = "All";
		internal const string OnlineGroupName = "Online";
		internal const string OfflineGroupName = "Offline";
		internal const string BigBuddies = "Ambassadors";
		/// <summary>{0}: the group's name.</summary>
		internal const string DeleteGroup = "Delete the group {0} and the comrades in it?";
		internal const string DeleteGroupCaption = "Delete Group";
		internal const string RemoveBuddyCaption = "Remove Comrade";
		/// <summary>{0}: the patch's title.</summary>
		internal const string MessagePatch = "Patch Ready: {0}";
	}
}
