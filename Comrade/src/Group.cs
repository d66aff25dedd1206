using System;

namespace Comrade
{
	/// <summary>
	/// A group of the buddy list tree; it holds buddies or, at the root, other groups.
	/// </summary>
	public class Group : Item
	{
		private readonly ItemList _items;
		private bool _expanded = true;

		public Group()
		{
			_items = new ItemList(this);
		}

		public ItemList Items
		{
			get { return _items; }
		}

		/// <summary>
		/// A read-only group's items cannot be moved out or removed by the user.
		/// </summary>
		public virtual bool ReadOnly
		{
			get { return false; }
		}

		public bool Expanded
		{
			get { return _expanded; }
			set
			{
				if (_expanded == value)
					return;
				_expanded = value;
				OnPropertyChanged("Expanded");
			}
		}

		/// <summary>
		/// The item of this group with the same ID and type as the given one, or null.
		/// </summary>
		public Item Find(Item item)
		{
			return Find(item.ID, item.GetType());
		}

		public Item Find(int id, Type type)
		{
			foreach (Item item in _items)
			{
				if (item.ID == id && item.GetType() == type)
					return item;
			}
			return null;
		}

		/// <summary>
		/// Whether items of the type belong in this group: buddies, unless overridden.
		/// </summary>
		public virtual bool CanAdd(Type type)
		{
			return typeof(BuddyItem).IsAssignableFrom(type);
		}

		/// <summary>
		/// Whether the user may drop items of the type here.
		/// </summary>
		public virtual bool CanDrop(Type type)
		{
			return !ReadOnly && CanAdd(type);
		}

		public override void Init()
		{
			foreach (Item item in _items)
				item.Init();
		}

		public override void Destroy()
		{
			foreach (Item item in _items)
				item.Destroy();
		}
	}
}
