using System;

namespace BelbeTia.Core
{
	/// <summary>
	/// Which version of Windows the program runs on.
	/// </summary>
	public static class OSInformation
	{
		public enum OS
		{
			Unknown,
			Vista,
			Vista64,
			Win7,
			/// <summary>The same as Vista.</summary>
			WinVista = Vista,
		}

		/// <summary>
		/// Windows 6.0 is Vista (Vista64 on a 64-bit system), 6.1 is Windows 7; anything else is
		/// Unknown.
		/// </summary>
		public static OS OSVersion
		{
			get
			{
				OperatingSystem os = Environment.OSVersion;
				if (os.Platform != PlatformID.Win32NT || os.Version.Major != 6)
					return OS.Unknown;
				if (os.Version.Minor == 0)
					return Environment.Is64BitOperatingSystem ? OS.Vista64 : OS.Vista;
				if (os.Version.Minor == 1)
					return OS.Win7;
				return OS.Unknown;
			}
		}
	}
}
