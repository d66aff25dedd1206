using System;
using System.Collections.ObjectModel;

namespace Comrade
{
	/// <summary>
	/// The items of a group. Removing an item destroys it, except when it is being moved to another
	/// group through RemoveInternal and InsertInternal.
	/// </summary>
	public class ItemList : ObservableCollection<Item>
	{
		private readonly Group _owner;
		private bool _moving;

		public ItemList(Group owner)
		{
			_owner = owner;
		}

		public Group Owner
		{
			get { return _owner; }
		}

		/// <summary>
		/// The first item with this name, in any case, or null.
		/// </summary>
		public Item Find(string name)
		{
			foreach (Item item in this)
			{
				if (String.Compare(item.Name, name, true) == 0)
					return item;
			}
			return null;
		}

		public void InsertInternal(int index, Item item)
		{
			Insert(index, item);
		}

		public void RemoveInternal(Item item)
		{
			_moving = true;
			try
			{
				Remove(item);
			}
			finally
			{
				_moving = false;
			}
		}

		protected override void InsertItem(int index, Item item)
		{
			item.Parent = _owner;
			base.InsertItem(index, item);
		}

		protected override void RemoveItem(int index)
		{
			Item item = this[index];
			// Listeners still see the parent while the removal is announced.
			base.RemoveItem(index);
			item.Parent = null;
			if (!_moving)
				item.Destroy();
		}
	}
}
