/*
 * Lists the entries of ApplicationState.Instance.BuddySyncManager, each wrapped in a BuddySyncInfo
 * that looks up its profile and whether that profile is a buddy, a pending buddy or neither. On
 * Loaded the control loads the manager, marks every entry processed, subscribes once to the
 * connection's buddy list changes and fills the list. On Unloaded it unsubscribes and saves the
 * manager. Populate rebuilds the whole collection whenever the buddy list, the sync option or the
 * hide checkbox changes. It then sorts and groups the default view by comrade status and applies
 * the filter, and each rebuild is announced through PropertyChanged for View.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using BelbeTia.Core;
using BelbeTia.Core.Collections;
using BelbeTia.Presence;
using System.Collections.Specialized;
using Comrade.UI.WPF;

namespace Comrade.UI.WPF.Controls
{
	public partial class BuddySyncControl:UserControl,INotifyPropertyChanged
	{
		#region BuddySyncInfo

		/// <summary>
		/// A snapshot of one sync entry: its profile and Comrade status are looked up once in the
		/// constructor, so they only change when Populate builds a new instance.
		/// </summary>
		public class BuddySyncInfo
		{
			/// <summary>
			/// Populate sorts ascending by this enum, so with values False, Pending, True in that
			/// order, non-buddies come first and comrades last.
			/// </summary>
			public enum ComradeStatus
			{
				False,
				Pending,
				True
			}

			Profile profile;

			public Profile Profile
			{
				get { return profile; }
			}

			public string Network
			{
				get { return syncData.IMService; }
			}

			public string NetworkAlias
			{
				get { return syncData.IMName; }
			}

			ComradeStatus comrade;

			public ComradeStatus Comrade
			{
				get { return comrade; }
			}

			BuddySyncData syncData;

			public BuddySyncData SyncData { get { return syncData; } }

			public BuddySyncInfo(BuddySyncData bsd)
			{
				Connection c = ApplicationState.Instance.Connection;
				syncData = bsd;
				profile = c.GetProfile(bsd.ProfileID);
				// IsBuddy is checked before IsPendingBuddy, so a profile reported by both counts
				// as True.
				if(c.IsBuddy(bsd.ProfileID))
					comrade = ComradeStatus.True;
				else if(c.IsPendingBuddy(bsd.ProfileID))
					comrade = ComradeStatus.Pending;
				else
					comrade = ComradeStatus.False;
			}
		}

		#endregion



		ObservableCollection<BuddySyncInfo> syncBuddies;
		ProfileOptions profileOptions;
		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(string info)
		{
			if(PropertyChanged != null)
				PropertyChanged(this,new PropertyChangedEventArgs(info));
		}

		private ICollectionView view;

		public ICollectionView View
		{
			get { return view; }
		}
		/// <summary>
		/// Reads false and ignores writes when profileOptions is null, as in design mode. Setting
		/// the current value again does nothing; a real change rebuilds the list and then notifies.
		/// </summary>
		public bool SyncEnabled
		{
			get 
			{
				if(profileOptions != null)
				{
					return profileOptions.EnableBuddySync;
				}
				return false;
			}
			set
			{
				if(profileOptions != null)
				{
					if(profileOptions.EnableBuddySync == value)
						return;
					profileOptions.EnableBuddySync = value;
					Populate();
					OnPropertyChanged("SyncEnabled");
				}
			}
		}


		/// <summary>
		/// Keeps Loaded from adding the Buddies handler a second time if it fires again before
		/// Unloaded.
		/// </summary>
		bool subscribed = false;

		public BuddySyncControl()
		{
			// In the designer ApplicationState is never touched, so profileOptions stays null.
			if(!(bool)GetValue(System.ComponentModel.DesignerProperties.IsInDesignModeProperty)){
				profileOptions = ApplicationState.Instance.ProfileOptions;
			}

			InitializeComponent();
			this.Loaded += new RoutedEventHandler(BuddySyncControl_Loaded);
			this.Unloaded += new RoutedEventHandler(BuddySyncControl_Unloaded);
			syncBuddies = new ObservableCollection<BuddySyncInfo>();
		}

		#region event handlers

		void BuddySyncControl_Loaded(object sender, RoutedEventArgs e)
		{
			if((bool)GetValue(System.ComponentModel.DesignerProperties.IsInDesignModeProperty)){
				return;
			}
			ApplicationState.Instance.BuddySyncManager.Load();
			foreach(BuddySyncData bsd in ApplicationState.Instance.BuddySyncManager.Items)
			{
				// Every entry is flagged as processed as soon as the control is shown.
				bsd.Processed = true;
			}


			if(!subscribed)
			{
				ApplicationState.Instance.Connection.Buddies.CollectionChanged += new NotifyCollectionChangedEventHandler(Buddies_CollectionChanged);
				subscribed = true;
			}
			Populate();
		}

		void Buddies_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			Populate();
		}

		void BuddySyncControl_Unloaded(object sender, RoutedEventArgs e)
		{
			// Removal with a new delegate still detaches the handler added in Loaded, since
			// delegates match by target and method.
			ApplicationState.Instance.Connection.Buddies.CollectionChanged -= new NotifyCollectionChangedEventHandler(Buddies_CollectionChanged);
			subscribed = false;
			ApplicationState.Instance.BuddySyncManager.Save();
		}



		#endregion



		#region utils

		/// <summary>
		/// Does nothing until the lstview part exists, so calls before the template is loaded are
		/// dropped.
		/// </summary>
		private void Populate()
		{
			if(lstview == null)
				return;
			syncBuddies.Clear();
			foreach(BuddySyncData bsd in ApplicationState.Instance.BuddySyncManager.Items)
			{
				syncBuddies.Add(new BuddySyncInfo(bsd));
			}
			lstview.ItemsSource = syncBuddies;

			// The default view for the same collection comes back on every rebuild, so the old
			// handler is detached first to avoid attaching it twice.
			if(view != null)
				view.CurrentChanged -= view_CurrentChanged;
			view = CollectionViewSource.GetDefaultView(lstview.ItemsSource);
			if(view == null)
				OnPropertyChanged("View");
			else
			{
				view.CurrentChanged += view_CurrentChanged;
				if(view.CanSort && view.CanFilter)
				{
					// DeferRefresh applies the cleared and re-added sort, grouping and filter in
					// one refresh instead of one per change.
					using(view.DeferRefresh())
					{
						view.SortDescriptions.Clear();
						view.GroupDescriptions.Clear();
						view.SortDescriptions.Add(new SortDescription("Comrade",ListSortDirection.Ascending));
						view.GroupDescriptions.Add(new PropertyGroupDescription("Comrade"));
						view.Filter = BuddySyncFilter;
					}
				}
				OnPropertyChanged("View");
			}
		}

		void view_CurrentChanged (object sender, EventArgs e)
		{
			if(view == null)
				return;
			OnPropertyChanged("View");
		}

		/// <summary>
		/// Items that are not BuddySyncInfo are hidden; when HideComradesCheckbox is checked,
		/// entries with status True are hidden too, while pending entries and non-buddies always
		/// show.
		/// </summary>
		bool BuddySyncFilter(object o)
		{
			BuddySyncInfo bsi = o as BuddySyncInfo;
			if(bsi == null)
				return false;
			if(HideComradesCheckbox.IsChecked == true)
			{
				if(bsi.Comrade == BuddySyncInfo.ComradeStatus.True)
					return false;
			}

			return true;
		}

		private void Clear()
		{
			lstview.ItemsSource = null;
		}

		#endregion

		/// <summary>
		/// Rebuilding reapplies the filter with the checkbox's new state.
		/// </summary>
		private void HideComradesCheckbox_Click(object sender, RoutedEventArgs e)
		{
			Populate();
		}
	}
}
