/*
 * Keeps the collection equal to the comrades whose location is a server of the chosen game. It
 * rebuilds itself from App.Connection.Buddies whenever the game, the wiring, the buddy list or a
 * buddy's Location changes. While unwired or with no game set, it stays empty.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using BelbeTia.Presence;
using BelbeTia.Services;

namespace Comrade.SmartMatch
{
	/// <summary>
	/// The comrades playing on a server of Service: their location's protocol is the game's scope
	/// and names a server's address. It follows their locations while its events are wired.
	/// </summary>
	public class BuddiesPlayingList : ObservableCollection<Buddy>
	{
		private Service service;
		private bool wired;

		public Service Service
		{
			get { return service; }
			set
			{
				service = value;
				update();
			}
		}

		public void WireEvents(bool attach)
		{
			BuddyCollection buddies = App.Connection.Buddies;
			// Handlers are always removed first, so calling WireEvents(true) twice does not
			// subscribe twice.
			buddies.CollectionChanged -= buddies_CollectionChanged;
			foreach (Buddy buddy in buddies)
				buddy.PropertyChanged -= buddy_PropertyChanged;
			wired = attach;
			if (attach)
			{
				buddies.CollectionChanged += buddies_CollectionChanged;
				foreach (Buddy buddy in buddies)
					buddy.PropertyChanged += buddy_PropertyChanged;
			}
			update();
		}

		private void buddies_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Handlers follow buddies as they are added to or removed from the list.
			if (e.OldItems != null)
			{
				foreach (Buddy buddy in e.OldItems)
					buddy.PropertyChanged -= buddy_PropertyChanged;
			}
			if (e.NewItems != null)
			{
				foreach (Buddy buddy in e.NewItems)
					buddy.PropertyChanged += buddy_PropertyChanged;
			}
			update();
		}

		private void buddy_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Other property changes do not affect membership.
			if (e.PropertyName == "Location")
				update();
		}

		private void update()
		{
			Clear();
			if (!wired || service == null)
				return;
			foreach (Buddy buddy in App.Connection.Buddies)
			{
				Location location = buddy.Location;
				// A buddy needs a non-empty address and a protocol equal to the game's Scope,
				// ignoring case.
				if (location != null && location.Address.Length > 0 && String.Compare(location.Protocol, service.Scope, true) == 0)
					Add(buddy);
			}
		}
	}
}
