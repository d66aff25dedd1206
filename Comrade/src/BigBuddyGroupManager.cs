/*
 * Builds a read-only group named by the BigBuddies resource, with one item per ambassador ID in
 * the manager's list; CanAdd refuses every type.
 */
using System;

namespace Comrade
{
	/// <summary>
	/// The built-in group of the ambassadors.
	/// </summary>
	public class BigBuddyGroupManager : Group
	{
		public BigBuddyGroupManager(BigBuddyManager bigBuddyManager)
		{
			Name = Properties.Resources.BigBuddies;
			// Items follow the manager's order, and a repeated ID gives a repeated item because
			// nothing here checks for one.
			foreach (int id in bigBuddyManager.BigBuddies)
			{
				BigBuddyItem item = new BigBuddyItem();
				item.ID = id;
				Items.Add(item);
			}
		}

		public override bool ReadOnly
		{
			get { return true; }
		}

		public override bool CanAdd(Type type)
		{
			return false;
		}
	}
}
