using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Net;
using System.Xml;

using BelbeTia.Core;
using BelbeTia.Core.Diagnostics;

namespace Comrade.WhatsNew
{
	/// <summary>
	/// The news of the What's New window, read from the feed the settings name (WhatsNew.Feed): an
	/// ArrayOfItem of Item elements, each with its ID, the address of its page (Template, relative to
	/// the feed) and what the page shows. The IDs of the items the user saw are kept in
	/// Information.DataRoot between runs.
	/// </summary>
	public class Feed : INotifyPropertyChanged
	{
		private readonly List<FeedItem> _all = new List<FeedItem>();
		private readonly List<FeedItem> _items = new List<FeedItem>();
		private readonly List<string> _seen = new List<string>();
		private XmlDocument _document = new XmlDocument();
		private FeedItem _currentItem;
		private bool _showNewOnly;
		private string _error;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Items lists only the items the user has not seen.
		/// </summary>
		public bool ShowNewOnly
		{
			get { return _showNewOnly; }
			set
			{
				_showNewOnly = value;
				Select();
			}
		}

		/// <summary>
		/// The feed as it was read.
		/// </summary>
		public XmlDocument Document
		{
			get { return _document; }
		}

		/// <summary>
		/// The items shown, in the feed's order.
		/// </summary>
		public List<FeedItem> Items
		{
			get { return _items; }
		}

		/// <summary>
		/// The item shown now; null when there are none. It counts as seen.
		/// </summary>
		public FeedItem CurrentItem
		{
			get { return _currentItem; }
			private set
			{
				_currentItem = value;
				if (value != null && !_seen.Contains(value.ID))
					_seen.Add(value.ID);
				OnPropertyChanged("CurrentItem");
			}
		}

		public bool HasNext
		{
			get { return _items.IndexOf(_currentItem) < _items.Count - 1; }
		}

		public bool HasPrevious
		{
			get { return _items.IndexOf(_currentItem) > 0; }
		}

		/// <summary>
		/// Why the feed could not be read; null when it was.
		/// </summary>
		public string Error
		{
			get { return _error; }
		}

		/// <summary>
		/// Reads the feed and the items the user saw.
		/// </summary>
		public void Load()
		{
			_all.Clear();
			_error = null;
			string url = ConfigurationSettings.AppSettings["WhatsNew.Feed"];
			try
			{
				XmlDocument document = new XmlDocument();
				using (WebClient client = new WebClient())
					document.LoadXml(client.DownloadString(url));
				foreach (XmlElement item in document.SelectNodes("ArrayOfItem/Item"))
					_all.Add(new FeedItem(_all.Count, item["ID"].InnerText, new Uri(new Uri(url), item["Template"].InnerText).ToString()));
				_document = document;
			}
			catch (Exception ex)
			{
				Log.Warning("What's New could not be read from " + url, ex);
				_all.Clear();
				_error = ex.Message;
			}
			_seen.Clear();
			if (File.Exists(SeenFile))
				_seen.AddRange(File.ReadAllLines(SeenFile));
			Select();
		}

		public void Next()
		{
			if (HasNext)
				CurrentItem = _items[_items.IndexOf(_currentItem) + 1];
		}

		public void Previous()
		{
			if (HasPrevious)
				CurrentItem = _items[_items.IndexOf(_currentItem) - 1];
		}

		/// <summary>
		/// Keeps which items the user saw.
		/// </summary>
		public void Save()
		{
			File.WriteAllLines(SeenFile, _seen.ToArray());
		}

		private static string SeenFile
		{
			get { return Path.Combine(Information.DataRoot, "whatsnew.txt"); }
		}

		private void Select()
		{
			_items.Clear();
			foreach (FeedItem item in _all)
			{
				if (!_showNewOnly || !_seen.Contains(item.ID))
					_items.Add(item);
			}
			CurrentItem = _items.Count > 0 ? _items[0] : null;
		}

		private void OnPropertyChanged(string name)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(name));
		}
	}
}
