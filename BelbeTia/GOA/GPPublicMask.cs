using System;

namespace BelbeTia.GOA
{
	/// <summary>
	/// The parts of a profile its owner lets other players see.
	/// </summary>
	[Flags]
	public enum GPPublicMask
	{
		none = 0,
		email = 1,
		countryCode = 2,
		zipCode = 4,
		dateOfBirth = 8,
		buddyList = 16
	}
}
