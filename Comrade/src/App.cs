/*
 * Static pass-throughs to parts of ApplicationState.Instance. Each getter reads Instance anew, so
 * it follows the most recently constructed ApplicationState and throws NullReferenceException if
 * none has been made yet.
 */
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
		public static BelbeTia.Presence.Connection Connection
		{
			get { return ApplicationState.Instance.Connection; }
		}
		#endregion

		#region Games
		public static BelbeTia.Services.ServiceManager ServiceManager
		{
			get { return ApplicationState.Instance.ServiceManager; }
		}
		#endregion

		#region SmartMatch
		public static BelbeTia.Servers.ServerManager ServerManager
		{
			get { return ApplicationState.Instance.ServerManager; }
		}
		#endregion

		#region Library
		/// <summary>
		/// Null while nobody is signed in: SignedIn loads the options and SigningOut saves them,
		/// then drops them.
		/// </summary>
		public static ProfileOptions ProfileOptions
		{
			get { return ApplicationState.Instance.ProfileOptions; }
		}
		#endregion

		#region Start-up

		public static Reactions.Notices Notices
		{
			get { return ApplicationState.Instance.Notices; }
		}

		#endregion
	}
}
