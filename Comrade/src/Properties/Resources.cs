namespace Comrade.Properties
{
	/// <summary>
	/// The texts of the buddy list, the update window and the alerts.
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
		/// <summary>{0}: the patch's name.</summary>
		internal const string PatchMandatory = "{0} is required. Comrade must be updated before it can continue.";
		/// <summary>{0}: the patch's name.</summary>
		internal const string PatchAvailable = "{0} is available.";
		internal const string PatchNotAvailable = "Comrade is up to date.";
		internal const string PatchChecking = "Checking for updates...";
		internal const string PatchCheckComplete = "The check for updates is complete.";
		internal const string PatchDownloading = "Downloading the update...";
		internal const string PatchDownloadingComplete = "The update is downloaded.";
		internal const string PatchInstalling = "Installing the update...";
		/// <summary>{0}: the patch's title.</summary>
		internal const string MessagePatch = "Patch Ready: {0}";
	}
}
