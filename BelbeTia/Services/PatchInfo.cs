using System;

namespace BelbeTia.Services
{
	/// <summary>
	/// The newest patch of a game, as the patch list answers it ("version TAB file id TAB download url
	/// TAB mandatory"); an empty answer is the null patch (IsNull).
	/// </summary>
	public class PatchInfo
	{
		private readonly Service service;
		private readonly string[] fields;

		public PatchInfo(Service service, string answer)
		{
			this.service = service;
			fields = answer.Trim().Split('\t');
		}

		public Service Service
		{
			get { return service; }
		}

		/// <summary>
		/// No patch is listed for the game.
		/// </summary>
		public bool IsNull
		{
			get { return fields.Length < 4; }
		}

		/// <summary>
		/// The patch's version.
		/// </summary>
		public string NewVerID
		{
			get { return IsNull ? null : fields[0]; }
		}

		/// <summary>
		/// The download (file) id of the patch, 0 when it is only offered as a web download.
		/// </summary>
		public int FilePlanetID
		{
			get { return IsNull ? 0 : int.Parse(fields[1]); }
		}

		public string DownloadURL
		{
			get { return IsNull ? null : fields[2]; }
		}

		public bool IsMandatory
		{
			get { return !IsNull && fields[3] == "1"; }
		}
	}
}
