using System;
using System.Collections.Specialized;
using System.ComponentModel;
using BelbeTia.GOA;
using BelbeTia.Presence;

namespace Comrade
{
	/// <summary>
	/// A built-in group that shows the buddies of the connection that pass its filter; it follows
	/// the buddy list and the buddies' statuses once Init has run.
	/// </summary>
	public class BuddyFilterGroup : Group
	{
		public enum BuddyGroupType
		{
			/// <summary>Every buddy, pending ones too; new requests go here.</summary>
			SearchGroup,
			/// <summary>Buddies who are signed in.</summary>
			Online,
			/// <summary>Buddies who are not signed in, or have not yet answered.</summary>
			Offline
		}

		private readonly Connection _connection;
		private readonly BuddyGroupType _groupType;

		public BuddyFilterGroup(Connection connection, BuddyGroupType groupType)
		{
			_connection = connection;
			_groupType = groupType;
			Name = groupType == BuddyGroupType.Online ? Properties.Resources.OnlineGroupName
				: groupType == BuddyGroupType.Offline ? Properties.Resources.OfflineGroupName
				: Properties.Resources.AllGroupName;
		}

		public BuddyGroupType GroupType
		{
			get { return _groupType; }
		}

		public override bool ReadOnly
		{
			get { return true; }
		}

		public override bool CanAdd(Type type)
		{
			return false;
		}

		public override void Init()
		{
			Destroy();
			_connection.Buddies.CollectionChanged += Buddies_CollectionChanged;
			foreach (Buddy buddy in _connection.Buddies)
				buddy.PropertyChanged += Buddy_PropertyChanged;
			Refresh();
			base.Init();
		}

		public override void Destroy()
		{
			_connection.Buddies.CollectionChanged -= Buddies_CollectionChanged;
			foreach (Buddy buddy in _connection.Buddies)
				buddy.PropertyChanged -= Buddy_PropertyChanged;
			base.Destroy();
		}

		private bool Passes(Buddy buddy)
		{
			bool online = !buddy.Pending && buddy.Status != GPStatus.Offline;
			return _groupType == BuddyGroupType.SearchGroup || online == (_groupType == BuddyGroupType.Online);
		}

		/// <summary>
		/// Adds the buddies that pass the filter and are missing, and removes the others.
		/// </summary>
		private void Refresh()
		{
			for (int i = Items.Count - 1; i >= 0; i--)
			{
				Item item = Items[i];
				if (!_connection.Buddies.Contains(item.ID) || !Passes(_connection.Buddies[item.ID]))
					Items.RemoveAt(i);
			}
			foreach (Buddy buddy in _connection.Buddies)
			{
				if (Passes(buddy) && Find(buddy.ID, typeof(BuddyItem)) == null)
				{
					BuddyItem item = new BuddyItem();
					item.ID = buddy.ID;
					Items.Add(item);
					item.Init();
				}
			}
		}

		private void Buddies_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.OldItems != null)
			{
				foreach (Buddy buddy in e.OldItems)
					buddy.PropertyChanged -= Buddy_PropertyChanged;
			}
			if (e.NewItems != null)
			{
				foreach (Buddy buddy in e.NewItems)
					buddy.PropertyChanged += Buddy_PropertyChanged;
			}
			Refresh();
		}

		private void Buddy_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			Refresh();
		}
	}
}
