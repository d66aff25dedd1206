namespace Comrade
{
	using System;
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using BelbeTia.Presence;

	/// <summary>
	/// A manager for people (and buds) that lets server information do callbacks.
	/// </summary>
	public class PeopleManager
	{
		/// <summary>
		/// Null once Close has run; CheckDisposed and HookEvents both treat null as the closed
		/// state.
		/// </summary>
		private Connection _connection;
		/// <summary>
		/// Weak references so a Person no caller still holds can be collected; dead entries are
		/// dropped by ForeachPerson.
		/// </summary>
		private List<WeakReference> _weakPeople;
		private DateTime _lastCleanup;
		private readonly TimeSpan _cleanupDelay;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="connection">The presence connection to get people info from.</param>
		public PeopleManager(Connection connection)
		{
			if (connection == null)
			{
				throw new ArgumentNullException("connection");
			}

			this._connection = connection;
			this._weakPeople = new List<WeakReference>();
			this._cleanupDelay = TimeSpan.FromMinutes(1.0);
			this._lastCleanup = DateTime.Now;
			// Subscribes to the connection's buddy and profile lists, so Close must run to release
			// this manager from them.
			this.HookEvents(true);
		}

		/// <summary>
		/// Checks to see if this manager is disposed.
		/// </summary>
		public void CheckDisposed()
		{
			if (this._connection == null)
			{
				throw new ObjectDisposedException("PeopleManager");
			}
		}

		/// <summary>
		/// Gets a person by ID, it may be new, but it'll update from the buddies lists the presence SDK keeps.
		/// </summary>
		/// <param name="id">The profile ID to use.</param>
		/// <returns>A person associated with the profile ID.</returns>
		public Person GetPerson(int id)
		{
			this.CheckDisposed();
			Person person = null;
			// The whole list is walked even after a match, so each call also prunes dead
			// references and resets the cleanup timer.
			this.ForeachPerson(
				delegate(Person p)
				{
					if (p.ID == id)
					{
						person = p;
					}
				});

			// No live Person with this ID, so a new one is cached; callers asking for the same ID
			// while it stays alive get the same object.
			if (person == null)
			{
				person = new Person(id);
				WeakReference reference = new WeakReference(person, false);
				this._weakPeople.Add(reference);
			}

			return person;
		}

		/// <summary>
		/// Closes and clears the manager.
		/// </summary>
		public void Close()
		{
			// Unhooks before clearing the connection, because HookEvents does nothing once the
			// connection is null.
			this.HookEvents(false);
			this._connection = null;
		}

		/// <summary>
		/// Thinking function.  This does the necessary housecleaning to ensure our managed people are safe.
		/// </summary>
		public void Think()
		{
			this.CheckDisposed();
			DateTime current = DateTime.Now;
			// Pruning runs at most about once a minute, and any lookup or list change already
			// restarts the interval.
			if (current.Subtract(this._lastCleanup) > this._cleanupDelay)
			{
				this.ForeachPerson(null);
			}
		}

		/// <summary>
		/// Hooks the events that might change this.
		/// </summary>
		/// <param name="enable">True if we're hooking.</param>
		private void HookEvents(bool enable)
		{
			if (this._connection == null)
			{
				// Already closed
				return;
			}

			// Apply this to the lists we care about
			if (enable)
			{
				this._connection.Buddies.CollectionChanged += this.Buddies_CollectionChanged;
				this._connection.Profiles.CollectionChanged += this.Profiles_CollectionChanged;
			}
			else
			{
				this._connection.Buddies.CollectionChanged -= this.Buddies_CollectionChanged;
				this._connection.Profiles.CollectionChanged -= this.Profiles_CollectionChanged;
			}
		}

		/// <summary>
		/// A function to iterate over all the people stored in our caching list.  This also has the additional benefit of
		/// cleaning up the weak references that are dead.
		/// </summary>
		/// <param name="callback">A callback, this can be null.</param>
		private void ForeachPerson(Action<Person> callback)
		{
			// Walks backwards so removing dead entries does not shift the ones still to visit.
			for (int i = this._weakPeople.Count - 1; i >= 0; i--)
			{
				WeakReference reference = this._weakPeople[i];
				Person p = (Person)reference.Target;
				if (p == null)
				{
					// Remove dead people.
					this._weakPeople.Remove(reference);
				}
				else
				{
					// Callback alive
					if (callback != null)
					{
						callback(p);
					}
				}
			}

			// Every pass counts as a cleanup, including those made for lookups or change dispatch.
			this._lastCleanup = DateTime.Now;
		}

		/// <summary>
		/// A collection changed, dispatch it to all applicable buds.
		/// </summary>
		/// <param name="sender">The event sender.</param>
		/// <param name="e">The event arguments.</param>
		private void Profiles_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Every live Person gets the change; each one decides whether it applies to it.
			this.ForeachPerson(
				delegate(Person p)
				{
					p.ProfilesChanged(sender, e);
				});
		}

		/// <summary>
		/// A collection changed, dispatch it to all applicable buds.
		/// </summary>
		/// <param name="sender">The event sender.</param>
		/// <param name="e">The event arguments.</param>
		private void Buddies_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			this.ForeachPerson(
				delegate(Person p)
				{
					p.BuddiesChanged(sender, e);
				});
		}
	}
}
