/*
 * Static handlers for buddy-list context menus and commands: deleting buddies and groups, creating
 * and renaming user groups, and building and handling the copy-to and move-to group submenus.
 * Delete routes each item by kind to the private deleteGroup and deleteBuddy helpers, which may
 * confirm before removing the item from its parent's Items. CreateGroupListMenu fills a submenu
 * from GetUserGroups and wires each entry to CopyToGroupHandler or MoveToGroupHandler. Those
 * handlers later find the target group again by comparing the entry's header text with group
 * names.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Comrade;
using Comrade.UI.WPF;
using c = Comrade.Properties.Resources;

namespace Comrade
{
	public class BuddyListActionHandler
	{
		/// <summary>
		/// Dispatches on the item's runtime type. Big buddy items are tested before the Group and
		/// BuddyItem branches, so they open the big-buddy management page instead of being removed.
		/// Read-only groups, and items of any other kind, fall through with no action.
		/// </summary>
		public static void Delete( Item item, bool prompt )
		{
			//  Do nothing if we have nothing to delete
			if( item == null )
				return;
			//  Can't delete Big Buddy Root
			if( item is BigBuddyGroupManager )
				return;
			//  Special case for big buddies
			if( item is BigBuddyItem )
			{
				ManageBigBuddies();
			}
			else if( ( item is Group ) && ( ! ( ( Group )item ).ReadOnly ) )
			{
				deleteGroup( ( Group )item, prompt );
			}
			else if( ( item is BuddyItem ) )
			{
				deleteBuddy( item, prompt );
			}
		}

		/// <summary>
		/// A buddy whose parent is a UserBuddyGroup is removed directly from that parent, with
		/// confirmation only when prompt is true. A buddy under any other parent is passed by ID to
		/// the remove/ignore form instead.
		/// </summary>
		private static void deleteBuddy( Item item, bool prompt )
		{
			if( item.Parent is UserBuddyGroup )
			{
				// Defaults to Yes so that, when prompt is false, the removal goes ahead without a
				// dialog.
				MessageBoxResult result = MessageBoxResult.Yes;
				if( prompt )
				{
					string message = string.Format( @"Are you sure you want to remove {0}", item.Name );

					result = MessageBox.Show(
						Application.Current.MainWindow
						, message
						, c.RemoveBuddyCaption
						, MessageBoxButton.YesNo
						, MessageBoxImage.Question
						);
				}

				if( result == MessageBoxResult.Yes )
				{
					item.Parent.Items.Remove( item );
				}
			}
			else
			{
				ApplicationState.Instance.ShowRemoveIgnoreForm( item.ID, false );
			}
		}

		private static void deleteGroup( Group group, bool prompt )
		{
			if( group == null )
				return;
			if( group.ReadOnly )
				return;
			MessageBoxResult result = MessageBoxResult.Yes;
			// A group that still holds items is confirmed even when prompt is false; only an empty
			// group with prompt false is removed silently. For example, deleting a group with 3
			// buddies always shows the dialog.
			if( prompt || group.Items.Count > 0 )
			{
				string message = string.Format( c.DeleteGroup, group.Name );

				result = MessageBox.Show(
					Application.Current.MainWindow
					, message
					, c.DeleteGroupCaption
					, MessageBoxButton.YesNo
					, MessageBoxImage.Question
					);
			}

			if( result == MessageBoxResult.Yes )
				group.Parent.Items.Remove( group );
		}

		public static void ManageBigBuddies()
		{
			ApplicationState.Instance.GotoURL( @"http://buddies.example/Ambassadors", true );
		}

		/// <summary>
		/// Places the new group relative to the item the menu was opened on. On a group, it takes
		/// that group's own index, landing just before it; on a buddy, it lands just after the
		/// buddy's parent group.
		/// </summary>
		public static void CreateGroup( object sender )
		{
			Item	item	= GetItemFromSender( sender );

			NameGroupWindow window = new NameGroupWindow();
			if( window == null || item == null )
				return;

			window.Root = ApplicationState.Instance.BuddyList.Root;
			window.Owner = Application.Current.MainWindow;
			window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			// ShowDialog returns false or null when the dialog is cancelled or closed, and both
			// leave the list unchanged.
			if( window.ShowDialog().GetValueOrDefault() != true )
				return;

			UserBuddyGroup group = new UserBuddyGroup();
			group.Name = window.text.Text;

			int indexDelta = 0;
			if( ! ( item is Group ) )
			{
				indexDelta++;
				item = item.Parent;
			}
			// Example: for a buddy inside a group at index 2 of its parent, indexDelta is 1 and
			// item becomes that group, so the new group is inserted at 3. Opening the menu on the
			// group itself inserts at 2.
			int index = item.Parent.Items.IndexOf( item ) + indexDelta;
			item.Parent.Items.Insert( index, group );
			group.Init();
		}

		public static void RenameGroup( Group group )
		{
			NameGroupWindow window = new NameGroupWindow();
			window.text.Text = group.Name;
			window.Root = ApplicationState.Instance.BuddyList.Root;
			if( window.ShowDialog().GetValueOrDefault() == true )
				group.Name = window.text.Text;
		}

		public static void CreateGroupListMenu( object sender, bool copyElseMove )
		{
			MenuItem menu = sender as MenuItem;
			if( menu == null )
				return;

			Item item = menu.DataContext as Item;
			// Copying out of a read-only parent is allowed, but moving is not, because a move
			// removes the item from that parent. Groups themselves can never be copied or moved.
			menu.IsEnabled = item != null && ! ( item is Group ) && ( copyElseMove || ! item.Parent.ReadOnly );

			Group parent = item != null ? item.Parent : null;
			// The submenu is rebuilt on every call, so entries from an earlier opening are cleared
			// even when the menu ends up disabled.
			menu.Items.Clear();
			if( ! menu.IsEnabled )
				return;

			//  Get a list of editable groups
			List<Group> list = GetUserGroups( parent );

			foreach( Group group in list )
			{
				MenuItem groupItem = new MenuItem();
				groupItem.Header = group.Name;
				if( copyElseMove )
					groupItem.Click += new RoutedEventHandler( CopyToGroupHandler );
				else
					groupItem.Click += new RoutedEventHandler( MoveToGroupHandler );

				// Entries for groups whose Find already returns a match for the item stay listed
				// but disabled, so the same buddy is not added to a group twice.
				groupItem.IsEnabled = group.Find( item ) == null;
				menu.Items.Add( groupItem );
			}

			//  Nothing to do ... disable
			menu.IsEnabled = menu.Items.Count != 0;
		}

		/// <summary>
		/// The entry's DataContext is not set here, so it comes from the menu and is the item the
		/// menu was opened on; the header carries the target group's name. A fresh instance of the
		/// item's exact runtime type, with only the ID copied, goes to the top of the first group
		/// with a matching name.
		/// </summary>
		public static void CopyToGroupHandler( object sender, EventArgs e )
		{
			MenuItem groupItem = sender as MenuItem;
			if( groupItem == null )
				return;

			Item item = groupItem.DataContext as Item;
			if( item == null )
				return;

			//  Hunt down the group by name
			List<Group> groupList = GetUserGroups( item.Parent );
			string groupName = groupItem.Header.ToString();
			foreach( Group group in groupList )
			{
				// This name match is case-sensitive, while GetUserGroups excludes the current
				// group by a case-insensitive comparison.
				if( string.Compare( group.Name, groupName ) == 0 )
				{
					Item newItem = ( Item )Activator.CreateInstance( item.GetType() );
					newItem.ID		= item.ID;
					group.Items.Insert( 0, newItem );
					newItem.Init();
					break;
				}
			}
		}

		/// <summary>
		/// Unlike copying, the same item instance is moved: it is removed from its current parent
		/// and appended to the end of the group whose name matches the header.
		/// </summary>
		public static void MoveToGroupHandler( object sender, EventArgs e )
		{
			MenuItem groupItem = sender as MenuItem;
			if( groupItem == null )
				return;

			Item item = groupItem.DataContext as Item;
			// Repeats the read-only rule used when enabling the menu, so an item is never moved
			// out of a read-only parent.
			if( item == null || item.Parent.ReadOnly )
				return;

			//  Hunt down the group by name
			List<Group> groupList = GetUserGroups( item.Parent );
			string groupName = groupItem.Header.ToString();
			foreach( Group group in groupList )
			{
				if( string.Compare( group.Name, groupName ) == 0 )
				{
					item.Parent.Items.Remove( item );
					group.Items.Add( item );
				}
			}
		}

		/// <summary>
		/// Walks every item the buddy list enumerates and keeps groups that are writable and accept
		/// BuddyItem children. It skips any group whose name matches the given group's name,
		/// ignoring case; a null group skips nothing. The resulting order becomes the submenu
		/// order.
		/// </summary>
		public static List<Group> GetUserGroups( Group group )
		{
			List<Group>	list = new List<Group>();

			foreach( Item item in ApplicationState.Instance.BuddyList )
			{
				if( item is Group )
				{
					Group currentGroup = ( Group )item;
					//  Must be editable and accept buddies
					if( ! currentGroup.ReadOnly && ( currentGroup.CanAdd( typeof( BuddyItem ) ) ) )
					{
						//  Skip the current group, if known
						if( group == null || string.Compare( currentGroup.Name, group.Name, true ) != 0 )
							list.Add( currentGroup );
					}
				}
			}

			return list;
		}

		#region Support methods for context menus
		/// <summary>
		/// DataContext is declared separately on FrameworkElement and FrameworkContentElement, so
		/// each type is tested. Any other sender, or a DataContext that is not an Item, yields
		/// null.
		/// </summary>
		public static Item GetItemFromSender( object sender )
		{
			Item	item = null;

			if( sender is FrameworkElement )
				item = ( ( FrameworkElement )sender ).DataContext as Item;
			else if( sender is FrameworkContentElement )
				item = ( ( FrameworkContentElement )sender ).DataContext as Item;

			return item;
		}

		/// <summary>
		/// Same lookup as GetItemFromSender, but yields null unless the DataContext is a Group.
		/// </summary>
		public static Group GetGroupFromSender( object sender )
		{
			Group group = null;

			if( sender is FrameworkElement )
				group = ( ( FrameworkElement )sender ).DataContext as Group;
			else if( sender is FrameworkContentElement )
				group = ( ( FrameworkContentElement )sender ).DataContext as Group;

			return group;
		}
		#endregion
	}
}
