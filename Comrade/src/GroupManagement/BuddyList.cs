using System;

namespace Comrade.GroupManagement
{
	public class BuddyList : FlatList // we need to keep track of which groups are expanded for persistence across sessions
	{
		/// <summary>
		/// Static, so every BuddyList instance shares one dirty flag, and setting it on any
		/// instance affects them all.
		/// </summary>
		private static bool _isDirty = false;
		public bool IsDirty
		{
			get
			{
				return _isDirty;
			}
			set
			{
				_isDirty = value;
			}
		}

		public BuddyList()
		{
			if (ApplicationState.Instance == null) return;

			// Removing the handler first keeps it from being attached twice to this instance.
			ApplicationState.Instance.ReadyStateChanged -= new EventHandler(Instance_ReadyStateChanged);
			ApplicationState.Instance.ReadyStateChanged += new EventHandler(Instance_ReadyStateChanged);
		}

		protected override void expandCollapse(Group group)
		{
			_isDirty = true; // if the user expanded a group, put it on the list of stuff to save

			base.expandCollapse(group);
		}

		protected override void InsertItem(int index, Item item)
		{
			// Changes inside user groups are marked for saving; items in built-in groups are not.
			if (item is UserBuddyGroup || (item.Parent != null && item.Parent is UserBuddyGroup))
			{
				// if we inserted a new buddy, save it
				_isDirty = true;
			}

			base.InsertItem(index, item);
		}

		protected override void RemoveItem(int index)
		{
			Item item = this[index];
			if (item is Group || (item.Parent != null && item.Parent is UserBuddyGroup))
			{
				// if we removed something, save it
				_isDirty = true;
			}

			base.RemoveItem(index);
		}

		void Instance_ReadyStateChanged(object sender, EventArgs e)
		{
			// Set the group manager as the root of the buddy list when we log on, and revert it when we log off.
			if (App.ReadyState == ReadyState.Connected)
			{
				// Setting Root rebuilds the entire flat list from the group manager.
				Root = ApplicationState.Instance.GroupManager;
			}
			else if (App.ReadyState == ReadyState.LoggingOff)
			{
				Root = null;
			}
		}
	}
}
