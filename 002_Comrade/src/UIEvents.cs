namespace Comrade
{
	/// <summary>
	/// What the program asks of its windows: the windows subscribe (UIEventHandlers.WireEvents) and act.
	/// </summary>
	public static class UIEvents
	{
		#region Presence
		#endregion

		#region Games
		/// <summary>
		/// A game's options or the games lists changed (raised with null arguments for the lists).
		/// </summary>
		public static event System.ComponentModel.PropertyChangedEventHandler ProfileServiceOptionChanged;

		public static void OnProfileServiceOptionChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (ProfileServiceOptionChanged != null)
				ProfileServiceOptionChanged(sender, e);
		}
		#endregion
	}
}
