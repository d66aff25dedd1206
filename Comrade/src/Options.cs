using System.Drawing;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

using BelbeTia.Core;
using BelbeTia.Core.Configuration;
using BelbeTia.Core.Diagnostics;
using Microsoft.Win32;

namespace Comrade
{
	/// <summary>
	/// The program's options on this computer, whoever signs in: kept in options.xml in
	/// Information.DataRoot, saved at each change. AutoStart is the start-with-Windows value of the
	/// registry.
	/// </summary>
	public class Options : OptionsBase
	{
		private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

		private static Options _instance;

		private string _skin;
		private bool _alwaysOnTop;
		private Point _startLocation;
		private Size _startSize;
		private bool _hideWhenMinimized;

		/// <summary>
		/// The options, read from the file at first use.
		/// </summary>
		public static Options Instance
		{
			get
			{
				if (_instance == null)
					_instance = Load();
				return _instance;
			}
		}

		/// <summary>
		/// The name of the skin the windows wear.
		/// </summary>
		public string Skin
		{
			get { return _skin; }
			set { Set(ref _skin, value, "Skin"); }
		}

		/// <summary>
		/// The program starts when the user signs in to Windows.
		/// </summary>
		[XmlIgnore]
		public bool AutoStart
		{
			get
			{
				using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RunKey))
					return key != null && key.GetValue(ApplicationState.AppName) != null;
			}
			set
			{
				if (value == AutoStart)
					return;
				using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RunKey))
				{
					if (value)
						key.SetValue(ApplicationState.AppName, "\"" + Assembly.GetExecutingAssembly().Location + "\"");
					else
						key.DeleteValue(ApplicationState.AppName, false);
				}
				OnPropertyChanged("AutoStart");
			}
		}

		public bool AlwaysOnTop
		{
			get { return _alwaysOnTop; }
			set { Set(ref _alwaysOnTop, value, "AlwaysOnTop"); }
		}

		/// <summary>
		/// Where the main window was last; 0 for the window's own place.
		/// </summary>
		public Point StartLocation
		{
			get { return _startLocation; }
			set { Set(ref _startLocation, value, "StartLocation"); }
		}

		/// <summary>
		/// How big the main window was last; 0 for the window's own size.
		/// </summary>
		public Size StartSize
		{
			get { return _startSize; }
			set { Set(ref _startSize, value, "StartSize"); }
		}

		/// <summary>
		/// A minimized main window leaves the taskbar.
		/// </summary>
		public bool HideWhenMinimized
		{
			get { return _hideWhenMinimized; }
			set { Set(ref _hideWhenMinimized, value, "HideWhenMinimized"); }
		}

		private static string FileName
		{
			get { return Path.Combine(Information.DataRoot, "options.xml"); }
		}

		private static Options Load()
		{
			if (File.Exists(FileName))
			{
				try
				{
					return (Options)Serializer.XmlDeserialize(FileName, typeof(Options));
				}
				catch (System.InvalidOperationException ex)
				{
					Log.Warning("The options could not be read: " + FileName, ex);
				}
			}
			return new Options();
		}

		private void Set<T>(ref T field, T value, string name)
		{
			if (Equals(field, value))
				return;
			field = value;
			// The options being read from the file are not the instance yet, and not saved.
			if (_instance == this)
			{
				Directory.CreateDirectory(Information.DataRoot);
				Serializer.XmlSerialize(FileName, this);
			}
			OnPropertyChanged(name);
		}
	}
}
