using System;
using System.ComponentModel;

namespace Comrade
{
	/// <summary>
	/// An entry of the buddy list tree, a buddy or a group. A copy is made with the parameterless
	/// constructor and given the ID and Name; Init then hooks it up, and Destroy lets it go.
	/// </summary>
	public class Item : INotifyPropertyChanged
	{
		private Group _parent;
		private int _id;
		private string _name = String.Empty;
		private bool _visible = true;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// The group that holds this item; set by the group's item list.
		/// </summary>
		public Group Parent
		{
			get { return _parent; }
			internal set { _parent = value; }
		}

		/// <summary>
		/// A buddy's profile ID.
		/// </summary>
		public int ID
		{
			get { return _id; }
			set
			{
				_id = value;
				OnPropertyChanged("ID");
			}
		}

		public string Name
		{
			get { return _name; }
			set
			{
				if (_name == value)
					return;
				_name = value;
				OnPropertyChanged("Name");
			}
		}

		/// <summary>
		/// Whether the item shows in the flattened buddy list.
		/// </summary>
		public bool Visible
		{
			get { return _visible; }
			set
			{
				if (_visible == value)
					return;
				_visible = value;
				OnPropertyChanged("Visible");
			}
		}

		public virtual void Init()
		{
		}

		public virtual void Destroy()
		{
		}

		protected void OnPropertyChanged(string name)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(name));
		}
	}
}
