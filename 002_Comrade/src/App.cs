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

		#region Presence
		#endregion

		#region Games
		public static BelbeTia.Services.ServiceManager ServiceManager
		{
			get { return ApplicationState.Instance.ServiceManager; }
		}
		#endregion
	}
}
