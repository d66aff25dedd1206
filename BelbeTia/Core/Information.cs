using System.Configuration;

namespace BelbeTia.Core
{
	/// <summary>
	/// Where the program keeps its data, and the web locations it names.
	/// </summary>
	public static class Information
	{
		/// <summary>
		/// The folder of the program's data (set by the program at start-up).
		/// </summary>
		public static string DataRoot;

		/// <summary>
		/// Locations read from the program's settings (appSettings "Information.Dynamic.Name").
		/// </summary>
		public static class Dynamic
		{
			public static string ComradeStartupTutorials
			{
				get { return ConfigurationSettings.AppSettings["Information.Dynamic.ComradeStartupTutorials"]; }
			}
		}
	}
}
