using System;
using BelbeTia.GOA;

namespace BelbeTia.Presence
{
	/// <summary>
	/// Where a player is, written "protocol://address/link": the game's protocol, the server's
	/// address and what following it does, for example "chess://10.0.0.5:6500/join".
	/// </summary>
	public class Location
	{
		private readonly string _locationString;
		private readonly string _protocol;
		private readonly string _address;
		private readonly LocationLink _link;

		private Location(string locationString, string protocol, string address, LocationLink link)
		{
			_locationString = locationString;
			_protocol = protocol;
			_address = address;
			_link = link;
		}

		/// <summary>
		/// Reads a location string; null or empty gives null. A string without "://" is all protocol.
		/// </summary>
		public static Location Create(string locationString)
		{
			if (String.IsNullOrEmpty(locationString))
				return null;

			int i = locationString.IndexOf("://");
			if (i < 0)
				return new Location(locationString, locationString, String.Empty, LocationLink.None);

			string rest = locationString.Substring(i + 3);
			int slash = rest.IndexOf('/');
			string address = slash < 0 ? rest : rest.Substring(0, slash);
			string linkName = slash < 0 ? String.Empty : rest.Substring(slash + 1).Trim('/');
			LocationLink link;
			if (!Enum.TryParse(linkName, true, out link) || linkName.Length == 0 || Char.IsDigit(linkName[0]))
				link = LocationLink.None;
			return new Location(locationString, locationString.Substring(0, i), address, link);
		}

		public string LocationString
		{
			get { return _locationString; }
		}

		public string Protocol
		{
			get { return _protocol; }
		}

		/// <summary>
		/// The server's "host:port", or empty.
		/// </summary>
		public string Address
		{
			get { return _address; }
		}

		public LocationLink Link
		{
			get { return _link; }
		}

		public override string ToString()
		{
			return _locationString;
		}
	}
}
