using System;
using System.ComponentModel;

using BelbeTia.Core.Reactions;

namespace Comrade.Reactions
{
	/// <summary>
	/// The base of the program's alerts: raised now, seen and dismissed by the user.
	/// </summary>
	public abstract class NoticeBase : INotice, INotifyPropertyChanged
	{
		private readonly DateTime _when = DateTime.Now;
		private readonly string _category;
		private readonly bool _fleeting;
		private readonly object _data;
		protected bool _seen;
		private bool _dismissed;

		protected NoticeBase(string category, bool fleeting, object data)
		{
			_category = category;
			_fleeting = fleeting;
			_data = data;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>The kind of alert, e.g. "Update".</summary>
		public string Category { get { return _category; } }

		public DateTime When { get { return _when; } }

		public object Data { get { return _data; } }

		public bool Fleeting { get { return _fleeting; } }

		public bool Seen
		{
			get { return _seen; }
			set
			{
				if (_seen == value) return;
				_seen = value;
				OnPropertyChanged("Seen");
			}
		}

		public bool Dismissed { get { return _dismissed; } }

		/// <summary>
		/// The user does not want to see this notice again.
		/// </summary>
		public void Dismiss()
		{
			if (_dismissed) return;
			_dismissed = true;
			OnPropertyChanged("Dismissed");
		}

		public abstract string Title { get; }

		public abstract string Details { get; }

		public abstract string Description { get; }

		public abstract void Notice();

		protected virtual void OnPropertyChanged(string property)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(property));
		}

		/// <summary>
		/// The lists show a notice by its description.
		/// </summary>
		public override string ToString()
		{
			return Description;
		}
	}
}
