namespace Comrade
{
	/// <summary>
	/// Short ways to the parts of ApplicationState.Instance that the program's classes use.
	/// </summary>
	public static class App
	{
		public static ReadyState ReadyState
		{
			get { return ApplicationState.Instance.ReadyState; }
		}

		#region Start-up and notices

		public static Reactions.Notices Notices
		{
			get { return ApplicationState.Instance.Notices; }
		}

		#endregion

		#region Presence
		#endregion

		#region Games
		#endregion
	}
}
