using System;
using System.ComponentModel;
using System.IO;
using System.Xml;
using Microsoft.Win32;

namespace BelbeTia.Services
{
	/// <summary>
	/// One entry of the services catalogue: a supported game (or the program itself), how to find it
	/// installed on this machine and how to run it. Its own files (image, query rules) live in a
	/// folder named after its UniqueName beside the catalogue.
	/// </summary>
	public class Service : INotifyPropertyChanged
	{
		private readonly XmlElement entry;
		private readonly string folder;
		private RuleTranslator ruleTranslator;
		private string installPath;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raised for each of the service's files that is ready to be read (see Join).
		/// </summary>
		public event ServiceFileChangedEventHandler FileChanged;

		/// <param name="entry">the service's element of the catalogue</param>
		/// <param name="servicesFolder">the folder of the catalogue, which holds the services' folders</param>
		public Service(XmlElement entry, string servicesFolder)
		{
			this.entry = entry;
			folder = Path.Combine(servicesFolder, UniqueName);
		}

		public int ID { get { return Number("id"); } }
		public string UniqueName { get { return Text("uniqueName"); } }
		public string CommonName { get { return Text("commonName"); } }
		public string FullName { get { return Text("fullName"); } }
		public string Genre { get { return Text("genre"); } }
		public string InfoURL { get { return Text("infoURL"); } }
		public string PlayerStatsURL { get { return Text("playerStatsURL"); } }
		public int MaxPlayers { get { return Number("maxPlayers"); } }
		public int PartnerID { get { return Number("partnerID"); } }

		/// <summary>
		/// The short name the service is known by to the network (metrics, saved queries).
		/// </summary>
		public string Scope { get { return Text("scope"); } }

		public bool IsSmartMatchCapable { get { return Number("smartMatch") != 0; } }

		public EngineType Engine
		{
			get { return entry.HasAttribute("engine") ? (EngineType)Enum.Parse(typeof(EngineType), Text("engine")) : EngineType.Unknown; }
		}

		public RuleTranslator RuleTranslator
		{
			get
			{
				if (ruleTranslator == null)
					ruleTranslator = new RuleTranslator(this);
				return ruleTranslator;
			}
		}

		/// <summary>
		/// True when the file id is one of the downloads of this game (the catalogue's fileIDs).
		/// </summary>
		public bool FileIDMatch(string fileID)
		{
			return Array.IndexOf(Text("fileIDs").Split(','), fileID) >= 0;
		}

		#region Installation
		/// <summary>
		/// Set by QuickDetect: the game's executable was found.
		/// </summary>
		public bool Installed
		{
			get { return installPath != null; }
		}

		/// <summary>
		/// The full path of the game's executable, or null when it is not installed.
		/// </summary>
		public string RunPath
		{
			get { return Installed ? Path.Combine(installPath, LocalPath(Text("runPath"))) : null; }
		}

		/// <summary>
		/// The arguments the game runs with; given a server's address ("ip:port"), the catalogue's join
		/// arguments for it follow.
		/// </summary>
		public string GetRunArguments(string address)
		{
			string arguments = Text("runArguments");
			if (!String.IsNullOrEmpty(address) && entry.HasAttribute("joinArguments"))
				arguments = (arguments + " " + String.Format(Text("joinArguments"), address)).Trim();
			return arguments;
		}

		/// <summary>
		/// Finds the game's folder from its registry value (detectKey, detectValue) or its path
		/// (detectPath, environment variables expanded); it is installed when its executable is there.
		/// </summary>
		public void QuickDetect()
		{
			string path = null;
			if (entry.HasAttribute("detectKey"))
				path = Registry.GetValue(Text("detectKey"), Text("detectValue"), null) as string;
			else if (entry.HasAttribute("detectPath"))
				path = LocalPath(Environment.ExpandEnvironmentVariables(Text("detectPath")));
			if (path == null || !entry.HasAttribute("runPath") || !File.Exists(Path.Combine(path, LocalPath(Text("runPath")))))
				path = null;

			bool wasInstalled = Installed;
			installPath = path;
			if (wasInstalled != Installed)
				OnPropertyChanged("Installed");
		}
		#endregion

		#region Files
		/// <summary>
		/// Where the service's file of this name is kept.
		/// </summary>
		public string GetFilePath(string fileName)
		{
			return Path.Combine(folder, fileName);
		}

		/// <summary>
		/// Asks for the service's files: each one there is announced through FileChanged.
		/// </summary>
		public void Join()
		{
			if (!Directory.Exists(folder))
				return;
			foreach (string file in Directory.GetFiles(folder))
			{
				if (FileChanged != null)
					FileChanged(this, new ServiceFileChangedEventArgs(this, Path.GetFileName(file)));
			}
		}
		#endregion

		protected string Text(string name)
		{
			return entry.GetAttribute(name);
		}

		private int Number(string name)
		{
			return entry.HasAttribute(name) ? int.Parse(Text(name)) : 0;
		}

		/// <summary>
		/// A catalogue path (written with '\') as this system writes it.
		/// </summary>
		private static string LocalPath(string path)
		{
			return path.Replace('\\', Path.DirectorySeparatorChar);
		}

		protected void OnPropertyChanged(string property)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(property));
		}
	}
}
