using System;
using System.Globalization;

namespace Comrade
{
	/// <summary>
	/// The names of the countries of the players' profiles.
	/// </summary>
	public static class Countries
	{
		/// <summary>
		/// The English name of the country with this two-letter code; the code itself when it names
		/// none.
		/// </summary>
		public static string CountryFromCode(string code)
		{
			try
			{
				return new RegionInfo(code).EnglishName;
			}
			catch (ArgumentException)
			{
				return code;
			}
		}
	}
}
