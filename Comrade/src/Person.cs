/*
 * Mirrors one user ID as a Person, keeping the matching Profile and Buddy from the connection and
 * deriving IsBuddy, OnlineMode and CanGoToLocation from the buddy. The constructor looks both up
 * once. ProfilesChanged and BuddiesChanged have the shape of collection-changed handlers and find
 * the match again among the removed and added items. Setting Buddy moves the PropertyChanged
 * subscription from the old buddy to the new one, so later Status, Location or Pending changes
 * recompute the derived values. Each setter notifies, with old and new values, only when the value
 * really changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using BelbeTia.Core;
using BelbeTia.Presence;

namespace Comrade
{
	public class Person : INotifyPropertyChanged, IWeakEventListener
	{
		/// <summary>
		/// Explicit add and remove with Synchronized lock the instance while subscribers change.
		/// NotifyPropertyChanged reads the field without that lock.
		/// </summary>
		private PropertyChangedEventHandler _propertyChanged;
		public event PropertyChangedEventHandler PropertyChanged {
			[MethodImpl(MethodImplOptions.Synchronized)]
			add { _propertyChanged += value; }
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove { _propertyChanged -= value; }
		}
		private void NotifyPropertyChanged(PropertyChangedEventArgs args)
		{
			// With no subscribers the delegate field is null, and invoking it would throw.
			if (_propertyChanged != null)
				_propertyChanged(this, args);
		}
		
		#region Buddy Property
		private Buddy _buddy = null;
		public Buddy Buddy {
			get { return _buddy; }
			set
			{
				if (value == _buddy) return;
				
				// Unhooks the old buddy before _buddy is overwritten, since HookBuddy needs both
				// values. The buddy holds this Person while it is hooked (a plain handler, because
				// the weak event manager is WPF's and the logic runs without WPF).
				HookBuddy(_buddy, value);
				// The arguments are built before assignment so that they still carry the old
				// value.
				var info = new PropertyChangedInfoEventArgs("Buddy", _buddy, value);
				_buddy = value;
				NotifyPropertyChanged(info);
				
				// These run after _buddy is assigned because both read Buddy, and both depend on
				// it.
				UpdateIsBuddy();
				UpdateOnlineMode();
			}
		}
		#endregion
		#region Profile Property
		private Profile _profile = null;
		public Profile Profile {
			get { return _profile; }
			set
			{
				if (value == _profile) return;
				var info = new PropertyChangedInfoEventArgs("Profile", _profile, value);
				_profile = value;
				NotifyPropertyChanged(info);
				
				UpdateIsBuddy();
			}
		}
		#endregion
		
		#region OnlineMode Property
		private OnlineMode _onlineMode = OnlineMode.Unknown;
		public OnlineMode OnlineMode {
			get { return _onlineMode; }
			set
			{
				if (value == _onlineMode) return;
				var info = new PropertyChangedInfoEventArgs("OnlineMode", _onlineMode, value);
				_onlineMode = value;
				NotifyPropertyChanged(info);
			}
		}
		#endregion
		#region CanGoToLocation Property
		private bool _canGoToLocation;
		public bool CanGoToLocation {
			get { return _canGoToLocation; }
			set
			{
				if (value == _canGoToLocation) return;
				var info = new PropertyChangedInfoEventArgs("CanGoToLocation", _canGoToLocation, value);
				_canGoToLocation = value;
				NotifyPropertyChanged(info);
			}
		}
		#endregion
		#region Id property
		private readonly int _id;
		public int ID {
			get { return _id; }
		}
		#endregion
		/// <summary>
		/// Computed on each read and never announced through PropertyChanged. It is true when the
		/// ID is a big buddy that the connection does not report as a buddy.
		/// </summary>
		public bool IsAmbassador {
			get { return ApplicationState.Instance.BigBuddyManager.BigBuddies.Contains(_id) && !App.Connection.IsBuddy(_id); }
		}
		#region IsBuddy Property
		bool _isBuddy = false;
		public bool IsBuddy {
			get { return _isBuddy; }
			private set
			{
				if (value == _isBuddy) return;
				var info = new PropertyChangedInfoEventArgs("IsBuddy", _isBuddy, value);
				_isBuddy = value;
				NotifyPropertyChanged(info);
			}
		}
		#endregion
		
		internal Person(int id)
		{
			_id = id;
			// When no buddy matches, the setter returns at its equality check, so IsBuddy stays
			// false and OnlineMode stays Unknown from the field initializers.
			Profile = ApplicationState.Instance.Connection.GetProfile(id);
			Buddy = this.Find<Buddy>(ApplicationState.Instance.Connection.Buddies, BuddyCompare);
		}
		
		internal void ProfilesChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			// Removed items are handled before added ones, so a replace whose old and new items
			// both carry this ID first clears Profile and then sets the new one.
			var profile = this.Find<Profile>(e.OldItems, ProfileCompare);
			if (profile != null)
				Profile = null;
			profile = this.Find<Profile>(e.NewItems, ProfileCompare);
			if (profile != null)
				Profile = profile;
		}
		
		internal void BuddiesChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			var buddy = this.Find<Buddy>(e.OldItems, BuddyCompare);
			if (buddy != null)
				Buddy = null;
			buddy = this.Find<Buddy>(e.NewItems, BuddyCompare);
			if (buddy != null)
				Buddy = buddy;
		}
		
		protected bool ProfileCompare(Profile p)
		{
			return p.ID == ID;
		}
		
		protected bool BuddyCompare(Buddy b)
		{
			return b.ID == ID;
		}
		
		/// <summary>
		/// Returns the first non-null item that passes the predicate. It returns default(T) for a
		/// null collection, a null callback or no match. Any item that is not a T throws at the
		/// foreach cast.
		/// </summary>
		protected T Find<T>(System.Collections.IEnumerable collection, Predicate<T> callback)
		{
			if (collection == null || callback == null)
				return default(T);
			
			foreach (T item in collection)
				if (item != null && callback(item))
					return item;
			
			return default(T);
		}
		
		#region listen for property changes on buddy
		void HookBuddy(Buddy oldBuddy, Buddy newBuddy)
		{
			if (oldBuddy != null)
				oldBuddy.PropertyChanged -= BuddyPropertyChanged;
			
			if (newBuddy != null)
				newBuddy.PropertyChanged += BuddyPropertyChanged;
		}

		bool IWeakEventListener.ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
		{
			// Only deliveries from PropertyChangedEventManager are handled. Returning false
			// reports the event as unhandled.
			if (managerType == typeof(PropertyChangedEventManager)) {
				BuddyPropertyChanged(sender, (PropertyChangedEventArgs)e);
				return true;
			}
			return false;
		}

		void BuddyPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// A null or empty name means all properties changed, so both groups of derived values
			// are recomputed.
			if (string.IsNullOrEmpty(e.PropertyName)) {
				UpdateOnlineMode();
				UpdateIsBuddy();
				return;
			}
			if (e.PropertyName == "Status" || e.PropertyName == "Location") {
				UpdateOnlineMode();
			}
			if (e.PropertyName == "Pending") {
				UpdateIsBuddy();
			}
		}
		#endregion
		
		#region update properties
		void UpdateOnlineMode()
		{
			OnlineMode = Buddy == null ? OnlineMode.Unknown : ApplicationState.GetOnlineMode(Buddy);
			// Requires a buddy with a non-null Location that ApplicationState accepts.
			CanGoToLocation = Buddy != null && Buddy.Location != null && ApplicationState.Instance.CanGoToLocation(Buddy.Location);
		}
		
		void UpdateIsBuddy()
		{
			// A pending buddy does not yet count as a buddy.
			IsBuddy = Buddy != null && !Buddy.Pending;
		}
		#endregion
	}
}
