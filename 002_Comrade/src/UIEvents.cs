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
		#endregion
	}
}
