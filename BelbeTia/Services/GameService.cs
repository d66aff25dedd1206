using System.Xml;

namespace BelbeTia.Services
{
	/// <summary>
	/// A service that is a game (a &lt;game&gt; entry of the catalogue), with its fan site.
	/// </summary>
	public class GameService : Service
	{
		public GameService(XmlElement entry, string servicesFolder)
			: base(entry, servicesFolder)
		{
		}

		public string PlanetURL { get { return Text("planetURL"); } }
	}
}
