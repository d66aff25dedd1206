using BelbeTia.Services;

namespace Comrade
{
	/// <summary>
	/// A program the program started and follows: a game (with its Service) or a patch.
	/// </summary>
	public class RunningProcess
	{
		private readonly string path;
		private readonly Service service;

		public RunningProcess(string path, Service service)
		{
			this.path = path;
			this.service = service;
		}

		/// <summary>
		/// The program's file.
		/// </summary>
		public string Path
		{
			get { return path; }
		}

		/// <summary>
		/// The game it is, or null.
		/// </summary>
		public Service Service
		{
			get { return service; }
		}
	}
}
