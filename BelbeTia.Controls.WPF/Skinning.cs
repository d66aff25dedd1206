using System;
using System.IO;
using System.Windows;
using System.Windows.Markup;

namespace BelbeTia.Controls.WPF
{
	/// <summary>
	/// Loads the program's skin. A skin is a loose XAML file whose root is a ResourceDictionary,
	/// named after the skin: Skins\&lt;name&gt;.xaml in the program's folder (the folder of the
	/// executable). Its relative paths (images and the like) are read from the Skins folder, and
	/// since it is loose XAML, a clr-namespace in it names its assembly (assembly=Comrade). The
	/// skin is merged into Application.Current.Resources, replacing the one loaded before, so
	/// every DynamicResource and FindResource of the windows finds it; SkinnedWindow's style is
	/// the resource keyed {x:Type SkinnedWindow}. A name with no file loads the skin named
	/// Default, which ships with the program.
	/// </summary>
	public static class Skinning
	{
		/// <summary>
		/// The skin loaded when the asked one has no file.
		/// </summary>
		private const string DefaultName = "Default";

		private static string currentName = null;
		private static ResourceDictionary loaded = null;

		/// <summary>
		/// Raised after a skin has been loaded.
		/// </summary>
		public static event EventHandler SkinChanged;

		/// <summary>
		/// The folder that holds the skins.
		/// </summary>
		private static string Folder
		{
			get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Skins"); }
		}

		/// <summary>
		/// The name of the loaded skin. Setting it loads that skin (again, when it is the same
		/// one).
		/// </summary>
		public static string CurrentName
		{
			get { return currentName; }
			set { load(value); }
		}

		/// <summary>
		/// Loads the skin that follows the current one in the Skins folder, by name, after the
		/// last one the first.
		/// </summary>
		public static void NextSkin()
		{
			string[] files = Directory.Exists(Folder) ? Directory.GetFiles(Folder, "*.xaml") : new string[0];
			if (files.Length == 0)
				return;

			string[] names = new string[files.Length];
			for (int i = 0; i < files.Length; i++)
				names[i] = Path.GetFileNameWithoutExtension(files[i]);
			Array.Sort(names, StringComparer.OrdinalIgnoreCase);

			int index = Array.FindIndex(names, delegate(string name) { return string.Equals(name, currentName, StringComparison.OrdinalIgnoreCase); });
			load(names[(index + 1) % names.Length]);
		}

		private static void load(string name)
		{
			string path = string.IsNullOrEmpty(name) ? null : Path.Combine(Folder, name + ".xaml");
			if (path == null || !File.Exists(path))
			{
				name = DefaultName;
				path = Path.Combine(Folder, name + ".xaml");
			}

			ResourceDictionary skin;
			using (FileStream stream = File.OpenRead(path))
			{
				ParserContext context = new ParserContext();
				context.BaseUri = new Uri(path, UriKind.Absolute);
				skin = (ResourceDictionary)XamlReader.Load(stream, context);
			}

			if (loaded != null)
				Application.Current.Resources.MergedDictionaries.Remove(loaded);
			Application.Current.Resources.MergedDictionaries.Add(skin);
			loaded = skin;
			currentName = name;

			if (SkinChanged != null)
				SkinChanged(null, EventArgs.Empty);
		}
	}
}
