/*
 * Adds change notification to KeyedCollection. Each insert, removal, replacement or clear first
 * runs the base operation, then raises PropertyChanged for Count and Item[] and then
 * CollectionChanged with the matching action.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace BelbeTia.Core.Collections
{
	/// <summary>
	/// A keyed collection that tells its listeners of every change, as ObservableCollection does.
	/// </summary>
	public abstract class ObservableKeyedCollection<TKey, TItem> : KeyedCollection<TKey, TItem>, INotifyCollectionChanged, INotifyPropertyChanged
	{
		public event NotifyCollectionChangedEventHandler CollectionChanged;

		public event PropertyChangedEventHandler PropertyChanged;

		protected override void InsertItem(int index, TItem item)
		{
			base.InsertItem(index, item);
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
		}

		protected override void RemoveItem(int index)
		{
			// The item is read before the base removes it, so the event can carry it with its old
			// index.
			TItem item = this[index];
			base.RemoveItem(index);
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
		}

		protected override void SetItem(int index, TItem item)
		{
			// The outgoing item is captured first so the Replace event carries both the new and
			// the old item.
			TItem old = this[index];
			base.SetItem(index, item);
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, old, index));
		}

		protected override void ClearItems()
		{
			base.ClearItems();
			// A Reset carries no items; listeners must reread the whole collection.
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			// Both properties are reported even on Replace, where Count stays the same, and always
			// before CollectionChanged.
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs("Count"));
				PropertyChanged(this, new PropertyChangedEventArgs("Item[]"));
			}
			if (CollectionChanged != null)
				CollectionChanged(this, e);
		}
	}
}
