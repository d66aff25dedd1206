namespace Comrade.GroupManagement
{
	using System;
	using System.Collections.Specialized;
	using System.ComponentModel;

	using System.Collections.ObjectModel;

	/// <summary>
	/// Flattened list of items.
	/// </summary>
	public class FlatList : ObservableCollection<Item>
	{
		/// <summary>
		/// Group that houses/encapsulates this list.
		/// </summary>
		private Group treeRoot;

		/// <summary>
		/// Gets or sets the root of the tree - the original group to flatten.
		/// </summary>
		public Group Root
		{
			get
			{
				return this.treeRoot;
			}

			set
			{
				// Setting the same root again does nothing, so listeners are never attached twice.
				if (this.treeRoot == value)
				{
					return;
				}

				if (this.treeRoot != null)
				{
					this.listenToPropertyChangedRecursively(this.treeRoot, false);
					this.listenToCollection(this.treeRoot, false);
					// The old root is collapsed only after its listeners are detached, so this
					// change does not reach expandCollapse.
					this.treeRoot.Expanded = false;
				}

				this.Clear();
				this.treeRoot = value;
				if (this.treeRoot == null)
				{
					return;
				}

				// The root itself is never an item in the list, but it must be expanded or
				// addChildren and Find skip everything under it.
				this.treeRoot.Expanded = true;
				this.addChildren(this.treeRoot);
				this.listenToCollection(this.treeRoot, true);
				this.listenToPropertyChangedRecursively(this.treeRoot, true);
			}
		}

		/// <summary>
		/// Expands or collapses a group.
		/// </summary>
		/// <param name="group">The group to expand or collapse.</param>
		protected virtual void expandCollapse(Group group)
		{
			if (group.Expanded)
			{
				this.addChildren(group);
			}
			else
			{
				// Children are removed by position, so the group has to be found in the flat list
				// first; if it is absent, removeChildren does nothing.
				int index = this.IndexOf(group);
				this.removeChildren(index, group);
			}
		}

		/// <summary>
		/// Clears all of the items.
		/// </summary>
		protected override void ClearItems()
		{
			// Only handlers added through InsertItem are detached here; the root's own handler is
			// detached by the Root setter.
			foreach (Item item in this)
			{
				if (item is Group)
				{
					this.listenToCollection((Group)item, false);
				}
			}

			base.ClearItems();
		}

		/// <summary>
		/// Insert an item.
		/// </summary>
		/// <param name="index">The position to insert at.</param>
		/// <param name="item">The item to insert.</param>
		protected override void InsertItem(int index, Item item)
		{
			base.InsertItem(index, item);

			Group group = item as Group;
			if (group != null)
			{
				// Inserting a group also inserts its visible children right after it, so nested
				// groups expand recursively through InsertItem.
				this.addChildren(group);
				this.listenToCollection(group, true);
			}
		}

		/// <summary>
		/// Remove an item.
		/// </summary>
		/// <param name="index">The position to remove at.</param>
		protected override void RemoveItem(int index)
		{
			Item item = this[index];
			Group g = item as Group;

			if (g != null)
			{
				this.listenToCollection(g, false);
				this.removeChildren(index, g);
			}

			base.RemoveItem(index);
		}

		/// <summary>
		/// Adds group children to the list.
		/// </summary>
		/// <param name="group">The group whose children should be added.</param>
		private void addChildren(Group group)
		{
			if ((group == null) || !group.Expanded)
			{
				return;
			}

			foreach (Item child in group.Items)
			{
				// Find gives the item's position within the visible tree; -1 means it lies under a
				// collapsed or hidden group.
				int index = this.Find(child);
				if (index >= 0)
				{
					this.Insert(index, child);
				}
			}
		}

		/// <summary>
		/// Removes group children from the list.
		/// </summary>
		/// <param name="index">The position of the group owner.</param>
		/// <param name="group">The group whose children should be removed.</param>
		private void removeChildren(int index, Group group)
		{
			if (group == null || index < 0)
			{
				return;
			}

			index++;
			// Everything after the group is removed until an item that is not its child is reached.
			// Deeper descendants are removed along with their own group, by RemoveItem.
			while (index < this.Count)
			{
				if (this[index].Parent != group)
				{
					break;
				}

				this.RemoveAt(index);
			}
		}

		/// <summary>
		/// Gets the position of a specified item in the flattened list.
		/// </summary>
		/// <param name="item">An item in the list of groups/items.</param>
		/// <returns>The index of the item or -1.</returns>
		private int Find(Item item)
		{
			int index = -1;

			// The count starts at -1 so the first visible child of the root maps to index 0.
			if (Find(this.treeRoot, item, ref index))
			{
				// Items ahead of this one that are not in the list yet could push the count past
				// the end, so the result is capped at Count to stay a valid insert position.
				if (index > this.Count)
				{
					return this.Count;
				}
				else
				{
					return index;
				}
			}

			return -1;
		}

		/// <summary>
		/// Finds the specified item in the tree of items.
		/// </summary>
		/// <param name="group">The group to search in.</param>
		/// <param name="item">The item to search for.</param>
		/// <param name="index">The current index - this is passed by reference for efficiency purposes.</param>
		/// <returns>True/False as to whether it was found.</returns>
		public static bool Find(Group group, Item item, ref int index)
		{
			// The group needs to be expanded, and visible, for us to search it.
			if (!group.Expanded || !group.Visible)
			{
				return false;
			}

			foreach (Item child in group.Items)
			{
				if (child.Visible)
				{
					// Only visible items take a slot, so the running count matches the flat list
					// positions.
					index = index + 1;
					if (child == item)
					{
						return true;
					}

					if (child is Group)
					{
						if (Find((Group)child, item, ref index))
						{
							return true;
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Listens to the collection for changing events.
		/// </summary>
		/// <param name="group">The group in question.</param>
		/// <param name="attach">True if we're attaching.</param>
		private void listenToCollection(Group group, bool attach)
		{
			if (attach)
			{
				group.Items.CollectionChanged += new NotifyCollectionChangedEventHandler(this.list_CollectionChanged);
			}
			else
			{
				group.Items.CollectionChanged -= new NotifyCollectionChangedEventHandler(this.list_CollectionChanged);
			}
		}

		/// <summary>
		/// Listen to events recursively and attach group information to it.
		/// </summary>
		/// <param name="item">The item that might be a group.</param>
		/// <param name="attach">True if we should attach or not.</param>
		private void listenToPropertyChangedRecursively(Item item, bool attach)
		{
			if (attach)
			{
				item.PropertyChanged += new PropertyChangedEventHandler(this.item_PropertyChanged);
			}
			else
			{
				item.PropertyChanged -= new PropertyChangedEventHandler(this.item_PropertyChanged);
			}

			if (item is Group)
			{
				Group g = (Group)item;
				foreach (Item child in g.Items)
				{
					this.listenToPropertyChangedRecursively(child, attach);
				}
			}
		}

		/// <summary>
		/// A group changes its visible or expanded properties.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The arguments.</param>
		private void item_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			Item item = (Item)sender;
			if (e.PropertyName == "Expanded")
			{
				// Expansion/collapses have a different deal
				this.expandCollapse((Group)item);
				return;
			}
			else if (e.PropertyName == "Visible")
			{
				// See if this is apparent in our list or not.
				int index = this.IndexOf(item);
				// An item that is already in the list needs nothing more when it becomes visible.
				if (item.Visible)
				{
					// We're visible
					if (index >= 0)
					{
						// Already visible, but a folder changed, don't care.
						return;
					}

					index = this.Find(item);
					if (index >= 0)
					{
						this.Insert(index, item);
					}
				}
				else
				{
					// We're invisible
					if (index >= 0)
					{
						this.RemoveAt(index);
					}
				}
			}
		}

		/// <summary>
		/// The collection changed in one of the sub-groups.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The arguments.</param>
		private void list_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:

					// Attach listeners first.
					if (e.NewItems != null)
					{
						foreach (Item i in e.NewItems)
						{
							// Listeners go on first so that expansion changes on new groups are
							// tracked from the moment they are inserted.
							this.listenToPropertyChangedRecursively(i, true);
						}
					}

					if (e.NewItems != null)
					{
						foreach (Item item in e.NewItems)
						{
							int index = this.Find(item);
							if (index >= 0)
							{
								this.Insert(index, item);
							}
						}
					}

					break;
				case NotifyCollectionChangedAction.Remove:
					// Detach listeners first.
					if (e.OldItems != null)
					{
						foreach (Item item in e.OldItems)
						{
							this.listenToPropertyChangedRecursively(item, false);
						}
					}

					if (e.OldItems != null)
					{
						foreach (Item item in e.OldItems)
						{
							this.Remove(item);
						}
					}

					break;
				case NotifyCollectionChangedAction.Reset:
					// Just get the original folder in here and rip 'em out.
					ItemList itemList = sender as ItemList;
					int ownerIndex = this.IndexOf(itemList.Owner);
					if (ownerIndex >= 0)
					{
						this.removeChildren(ownerIndex, itemList.Owner);
					}
					else if (itemList.Owner == this.treeRoot)
					{
						// The root is never in the list, and everything in the list is under it.
						this.Clear();
					}

					break;
			}
		}
	}
}
