using System;
using System.Xml.Serialization;

namespace Comrade.SmartMatch
{
	/// <summary>
	/// A server the user keeps (favourite) or has played on (recent), with when and how much.
	/// </summary>
	public class ServerRecord
	{
		public ServerRecord()
		{
		}

		public ServerRecord(string name, string joinIPAndPort)
		{
			Name = name;
			JoinIPAndPort = joinIPAndPort;
		}

		[XmlAttribute]
		public string Name { get; set; }

		[XmlAttribute]
		public string JoinIPAndPort { get; set; }

		/// <summary>
		/// When the user last joined it (UTC).
		/// </summary>
		[XmlAttribute]
		public DateTime LastPlayed { get; set; }

		[XmlAttribute]
		public int PlayCount { get; set; }

		[XmlIgnore]
		public TimeSpan TotalPlayTime { get; set; }

		[XmlAttribute("TotalPlayTime")]
		public long TotalPlaySeconds
		{
			get { return (long)TotalPlayTime.TotalSeconds; }
			set { TotalPlayTime = TimeSpan.FromSeconds(value); }
		}
	}
}
