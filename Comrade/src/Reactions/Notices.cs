/*
 * Keeps notices ordered by When, newest first, and merges a repeat of an existing notice into its
 * slot.
 */
using System;

using BelbeTia.Core.Reactions;

namespace Comrade.Reactions
{
    public class Notices : BelbeTia.Core.Reactions.Notices
    {
        override protected void InsertItem(int index, INotice item)
        {
            if (item == null)
            {
                return;
            }

            // The caller's index is ignored; e.g. with Whens 9, 5, 2 an item at 6 stops at index
            // 1, while one at 1 runs to Count and is appended.
            for (index = 0; index < this.Count; index++)
            {
                if (item.When > this[index].When)
                {
                    break;
                }
            }

            INotice existing = this.Find(item.GetType(), item.Data);
            if (existing != null)
            {
                // A match takes precedence, so the new item goes into the old one's slot rather
                // than its time-sorted one.
                index = this.IndexOf(existing);
                this.RemoveAt(index);

                if (existing is Comrade.Reactions.MessageNotice)
                {
                    Comrade.Reactions.MessageNotice oldMessage = (Comrade.Reactions.MessageNotice)existing;
                    ((Comrade.Reactions.MessageNotice)item).Count = oldMessage.Count + 1;
                }
            }

            base.InsertItem(index, item);
        }
    }
}
