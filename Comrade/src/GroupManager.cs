using System;
using System.Collections.Generic;
using System.IO;
using BelbeTia.Presence;

namespace Comrade
{
	/// <summary>
	/// The root of the buddy list tree: the built-in groups (all, online, offline, ambassadors) and the
	/// user's groups, in the user's order. The order, what is expanded and the user's groups with their
	/// buddies are kept in a file between runs.
	/// </summary>
	public class GroupManager : Group
	{
		private readonly Connection _connection;
		private readonly BigBuddyManager _bigBuddyManager;

		public GroupManager(Connection connection, BigBuddyManager bigBuddyManager)
		{
			_connection = connection;
			_bigBuddyManager = bigBuddyManager;
		}

		/// <summary>
		/// The root holds groups only.
		/// </summary>
		public override bool CanAdd(Type type)
		{
			return typeof(Group).IsAssignableFrom(type);
		}

		/// <summary>
		/// Builds the tree from the file, or the built-in groups alone when there is none, and
		/// hooks it up.
		/// </summary>
		public void Load(string fileName)
		{
			Destroy();
			Items.Clear();
			string[] lines = File.Exists(fileName) ? File.ReadAllLines(fileName)
				: new string[] { "filter\tSearchGroup\t0", "filter\tOnline\t1", "filter\tOffline\t0", "bigbuddies\t\t0" };
			Group group = null;
			foreach (string line in lines)
			{
				// filter TYPE EXPANDED, bigbuddies - EXPANDED, group NAME EXPANDED, buddy ID NAME
				string[] row = line.Split('\t');
				if (row[0] == "buddy")
				{
					BuddyItem buddy = new BuddyItem();
					buddy.ID = int.Parse(row[1]);
					buddy.Name = row[2];
					group.Items.Add(buddy);
					continue;
				}
				if (row[0] == "filter")
				{
					group = new BuddyFilterGroup(_connection,
						(BuddyFilterGroup.BuddyGroupType)Enum.Parse(typeof(BuddyFilterGroup.BuddyGroupType), row[1]));
				}
				else if (row[0] == "bigbuddies")
				{
					group = new BigBuddyGroupManager(_bigBuddyManager);
				}
				else
				{
					group = new UserBuddyGroup();
					group.Name = row[1];
				}
				group.Expanded = row[2] == "1";
				Items.Add(group);
			}
			Init();
		}

		/// <summary>
		/// The Offline group shows while the player's options collect his offline buddies, and follows them.
		/// </summary>
		public void FollowOptions(ProfileOptions options)
		{
			System.ComponentModel.PropertyChangedEventHandler follow = delegate
			{
				foreach (Item item in Items)
				{
					BuddyFilterGroup group = item as BuddyFilterGroup;
					if (group != null && group.GroupType == BuddyFilterGroup.BuddyGroupType.Offline)
						group.Visible = options.CollectOfflineBuddies;
				}
			};
			options.PropertyChanged += follow;
			follow(options, null);
		}

		public void Save(string fileName)
		{
			List<string> lines = new List<string>();
			foreach (Item item in Items)
			{
				Group group = (Group)item;
				string expanded = group.Expanded ? "1" : "0";
				if (group is BuddyFilterGroup)
				{
					lines.Add(String.Join("\t", "filter", ((BuddyFilterGroup)group).GroupType.ToString(), expanded));
				}
				else if (group is BigBuddyGroupManager)
				{
					lines.Add(String.Join("\t", "bigbuddies", String.Empty, expanded));
				}
				else
				{
					lines.Add(String.Join("\t", "group", group.Name, expanded));
					foreach (Item buddy in group.Items)
						lines.Add(String.Join("\t", "buddy", buddy.ID.ToString(), buddy.Name));
				}
			}
			File.WriteAllLines(fileName, lines.ToArray());
		}
	}
}
