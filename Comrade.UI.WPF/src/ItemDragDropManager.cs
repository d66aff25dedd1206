using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BelbeTia.Core.Diagnostics;
using Comrade.UI.WPF.Controls;

namespace Comrade.UI.WPF
{
    /// <summary>
    /// Drag-and-drop and clipboard handling for the friends list rows, where each row is an Item
    /// and groups are Items that hold other Items.
    /// </summary>
    public class ItemDragDropManager : ListBoxDragDropManager<Item>
    { 
        /// <summary>
        /// Handles a row being dropped on an allowed drop target.
        /// </summary>
        public override void ProcessDrop(Item item, int oldIndex, int newIndex, DragDropEffects effect)
        {
            var srcGroup = item.Parent;

            // get the destination
            Group destGroup; int destIndexIntoDestGroup;
            // The destination group and insert position come from the row under the drop; an
            // invalid target ends the drop unchanged.
            if (!getDestinationInfo(item, newIndex, out destGroup, out destIndexIntoDestGroup))
                return;
            if (!(item is Group) && destGroup.Find(item) != null) // group items can be dropped twice (for merging)
                return;

            // Copy is tested before Move, so an effect carrying both flags copies.
            if ((effect & DragDropEffects.Copy) > 0)
            {
                // this is a copy.  Create a new item
                var newItem = (Item)Activator.CreateInstance(item.GetType());
                newItem.ID = item.ID;
                newItem.Name = item.Name;
                destGroup.Items.Insert(destIndexIntoDestGroup, newItem);
                ListBox.SelectedItem = newItem;
            }
            else if ((effect & DragDropEffects.Move) > 0)
            { 
                // Moving out of a read-only group leaves both groups untouched.
                if (srcGroup.ReadOnly) return;
                // The index was taken with the item in place; it shifts when the item leaves before it.
                if (srcGroup == destGroup && srcGroup.Items.IndexOf(item) < destIndexIntoDestGroup)
                    destIndexIntoDestGroup--;
                srcGroup.Items.RemoveInternal(item);
                destGroup.Items.InsertInternal(destIndexIntoDestGroup, item);
                ListBox.SelectedItem = item;
            }
        }
        
        /// <summary>
        /// Gets the allowed drag/drop effects for the given row.
        /// </summary>
        protected override DragDropEffects GetAllowedEffects(Item item, MouseDevice mouse)
        { 
            // Items with no parent, such as the root, cannot be dragged.
            if (item == null || item.Parent == null)
                return DragDropEffects.None;

            if (item is BigBuddyItem)		// can't drag/drop the bigbuddy
                return DragDropEffects.None;

            if (item is Group)				// groups can move only
                return DragDropEffects.Move | DragDropEffects.Scroll;

            // Children of a read-only group may only be copied out, never moved.
            if (item.Parent.ReadOnly)		// can't move children out of read-only groups
                return DragDropEffects.Copy | DragDropEffects.Scroll;

            return DragDropEffects.All;
        }

        /// <summary>
        /// Given the drag source (the row that is being dragged), and the drop target (where the cursor
        /// is hovering) determines if this is a valid drop location.
        /// </summary>
        protected override DragDropEffects GetDragEffect(Item item, DragDropKeyStates states, DragDropEffects allowedEffects, int indexUnderMouse)
        {
            if (item == null)
                return DragDropEffects.None;

            // An index of -1, meaning no row is under the mouse, yields no group and so no drop.
            Group destGroup = getDestGroup(indexUnderMouse, item);
            if (destGroup == null) return DragDropEffects.None;
            if (!destGroup.CanDrop(item.GetType())) return DragDropEffects.None; // cant drop that type
            
            var existingItem = destGroup.Find(item.ID, item.GetType()); // is it already there?
            // A non-group item cannot land in its own group, or in a group that already holds an
            // item with the same ID and type.
            if (!(item is Group) && (item.Parent == destGroup || existingItem != null))
                return DragDropEffects.None;

            // they must hold the right mouse button or control key to apply a copy
            if ((allowedEffects & DragDropEffects.Copy) > 0 && (allowedEffects & DragDropEffects.Move) > 0)
            {
                if (Mouse.RightButton == MouseButtonState.Pressed ||
                    (states & DragDropKeyStates.ControlKey) != 0)
                    return DragDropEffects.Copy;
                else
                    return DragDropEffects.Move;
            }
            else return allowedEffects;
        }

        private bool getDestinationInfo(Item item, int index, out Group destGroup,
			out int destIndexIntoGroup)
        {
            destGroup = getDestGroup(index, item);
            // Stays 0 when the drop lands on the destination group's own row, which inserts at the
            // top.
            destIndexIntoGroup = 0;   // so we may insert at zero group
			Group srcGroup = item.Parent;
            
            if (destGroup == null)
                return false;

            if (!destGroup.CanDrop(item.GetType())) return false; // cant drop that type

            // items other than groups must go to a different group
            if (!(item is Group) && destGroup == srcGroup)
                return false;
			
			// get the item at the index
			Item destItem = ListBox.Items[index] as Item;
			if (destItem == null) return false;
			
			int offsetWhenDroppingGroupOn = 0;
            // group is being dropped on a buddy.  The assumption here is that
            // the user wants to put the group after the buddy.  So adjust
            // the destination index we've calculated like is done for buddy->buddy
            if ((item is Group) && !(destItem is Group))
            {
                destItem = destItem.Parent;
                offsetWhenDroppingGroupOn = 1;
            }
			
			if (destItem == null) return false;
			
			// Dropping on the destination group's own row has no position inside it, so index 0 is
			// used.
			if (destGroup == destItem)
				destIndexIntoGroup = 0;
			else
            	destIndexIntoGroup = destGroup.Items.IndexOf(destItem);
			
			destIndexIntoGroup = destIndexIntoGroup + offsetWhenDroppingGroupOn;
            return true;			
        }

        /// <summary>
        /// Maps a row to the group a drop would go into: the row itself if it is a group, otherwise
        /// its parent.
        /// </summary>
        private Group getDestGroup(int index, Item dragItem)
        {
			if(index < 0) return null;
			Group destGroup;
			
			Item destItem = ListBox.Items[index] as Item;
			
			if (destItem is Group)
				destGroup = (Group)destItem;
			else 
				destGroup = destItem.Parent;
			
			// A dragged group goes beside the target group, not inside it, so the destination
			// moves one level up.
			if(dragItem is Group)
				destGroup = destGroup.Parent;
			
			return destGroup;
        }
		
		private Item getDestItem(int index, Item item)
		{
			if(index < 0) return null;
			
			var destItem = ListBox.Items[index] as Item;
			if (destItem == null) return null;

			if(item is Group && !(destItem is Group))
				return destItem.Parent;
			else return destItem;
		}
		
		
		private static Item getSourceItem(Item item)
		{
			if (item.Parent == null) return null;
			return item.Parent.Find(item);
		}
		
		private static Item getDestinationItem(Group group, Item item)
		{
			if (group == null || item == null) return null;
			return group.Find(item);
		}
		
		/// <summary>
        /// Allows keyboard shortcuts to be added to the list
        /// </summary>
        protected override void processKey(KeyEventArgs e)
        {
			// Modifiers must match exactly, so Ctrl+Shift+C does not copy. The shortcuts are
			// Ctrl+C or Ctrl+Insert to copy, Shift+Delete or Ctrl+X to cut, and Ctrl+V or
			// Shift+Insert to paste.
			if( (e.KeyboardDevice.Modifiers == ModifierKeys.Control) &&
			   (e.Key == Key.Insert || e.Key == Key.C) )
            {
            	// copy to clipboard, but dont remove the item from the list
				AddToClipboard(false);
            }
			else if ((e.KeyboardDevice.Modifiers == ModifierKeys.Shift) && (e.Key == Key.Delete) ||
			   (e.KeyboardDevice.Modifiers == ModifierKeys.Control) && (e.Key == Key.X))
            {
            	// copy to clipboard, and remove the item from the list
				AddToClipboard(true);
            }
			else if( (e.KeyboardDevice.Modifiers == ModifierKeys.Control && e.Key == Key.V) ||
			   (e.Key == Key.Insert && e.KeyboardDevice.Modifiers == ModifierKeys.Shift) )
			{
				PasteFromClipboard();
			}
        }
		
		/// <summary>
		/// Marked Serializable because it is stored on the clipboard under its own type and kept
		/// there after the program exits.
		/// </summary>
		[Serializable]
		public class ItemInfo
		{
			public string Name;
			public int ID;
			public Type Type;
			public int ParentID;
			public bool ParentReadOnly;
			
			public ItemInfo(Item item)
			{
				// A null item leaves every field at its default.
				if (item == null) return;
				this.Name = item.Name;
				this.ID = item.ID;
				this.Type = item.GetType();
				if (item.Parent != null)
				{
					this.ParentID = item.Parent.ID;
					this.ParentReadOnly = item.Parent.ReadOnly;
				}
			}
			
			/// <summary>
			/// Creates a new Item based on this item info
			/// </summary>
			/// <returns>The new item</returns>
			public Item GetItem()
			{
				Item item = null;
				try
				{
					// The stored Type needs a public parameterless constructor. Any failure here
					// reaches the caller.
					item = (Item)Activator.CreateInstance(this.Type);
					item.ID = this.ID;
					item.Name = this.Name;
				}
				catch
				{
					throw;
				}
				return item;
			}
		}
		
		public bool AddToClipboard(bool removeFromGroup)
		{
			// clear the clipboad
			Clipboard.Clear();
			
			// cast to item
			Item item = ListBox.SelectedItem as Item;
			// Groups are never placed on the clipboard. The clipboard has already been cleared by
			// this point, so a rejected copy leaves it empty.
			if(item == null || item is Group) // group cant go to clipboard
				return false;
			
			ItemInfo ii = new ItemInfo(item);
			
			DataObject data = new DataObject();
            // Two formats are stored: ItemInfo for pasting back into the list, and the plain name
            // as text for other programs.
            data.SetData(typeof(ItemInfo), ii);
			data.SetData(ii.Name); // also put the name on as text
			try
			{
	            // Passing true keeps the data on the clipboard after this program closes.
	            Clipboard.SetDataObject(data, true);
			}
			catch (Exception ex)
			{
				item = null;
				Log.Warning("Clipboard copy failed.", ex);
				return false;
			}

			// Removal happens only after a successful copy. A read-only parent returns false, but
			// the clipboard still holds the item.
			if (removeFromGroup)
			{
                if (item.Parent == null || item.Parent.ReadOnly) return false;
				item.Parent.Items.Remove(item);
			}

			return true;
		}
		
		public void PasteFromClipboard()
		{
			int index = ListBox.SelectedIndex;
			// With nothing selected, the paste targets row 0.
			if(index < 0) index = 0; // root is zero
			
			IDataObject iDataObject = Clipboard.GetDataObject();
			if (iDataObject == null || !iDataObject.GetDataPresent(typeof(ItemInfo)))
				return;
			ItemInfo ii = iDataObject.GetData(typeof(ItemInfo)) as ItemInfo;
			if(ii == null) return;
			Item item = ii.GetItem();
			
			// add/insert the item 
			if (item == null) return;
            // The paste goes through the normal drop rules as a copy, so the same destination
            // checks and duplicate checks apply. oldIndex is not read by ProcessDrop.
            ProcessDrop(item, 0, index, DragDropEffects.Copy);
		}
    }
}
