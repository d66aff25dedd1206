using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Comrade.DigitalLibrary;
using static Comrade.UI.WPF.DownloadCommands;
using BelbeTia.Controls.WPF;
using static BelbeTia.Downloader.Record;


namespace Comrade.UI.WPF.Controls
{
	/// <summary>
	/// Interaction logic for GamesListMine.xaml
	/// </summary>
	public partial class GamesListMine : UserControl
	{
        /// <summary>
        /// Shares the application-wide library manager; the XAML collection view binds to the same
        /// Items collection.
        /// </summary>
        private DigitalLibraryManager _digitalLibrary = ApplicationState.Instance.DigitalLibraryManager;

		public GamesListMine()
		{
			this.InitializeComponent();

            // Refreshes the library on every construction so the view starts from the current
            // items.
            _digitalLibrary.Refresh();

            // Events are wired only at runtime, so a designer instance never subscribes to the
            // static UIEvents.
            if (!(bool)this.GetValue(DesignerProperties.IsInDesignModeProperty))
            {
                // Loaded and Unloaded are paired because the control can be loaded more than once.
                // Without the unhook, the static ShowDownloads event would keep a reference to an
                // unloaded control.
                this.Loaded += new RoutedEventHandler(GamesListMine_Loaded);
                this.Unloaded += new RoutedEventHandler(GamesListMine_Unloaded);
            }
		}
        
        /// <summary>
        /// Sorts the list.
        /// </summary>
        private void sort()
        {
            ListCollectionView view = getCollectionView();

            // Before the resources load or profile options exist, the current order is kept.
            if (view == null || App.State.ProfileOptions == null) return; // nothing to sort by
            switch (App.State.ProfileOptions.PlayerInfoSelectedSortMyGames)
            {
                case ProfileOptionsEnums.PlayerInfoSortGames.Active:
                    view.CustomSort = new DigitalItem.ActiveDownloadSorter();
                    break;

                case ProfileOptionsEnums.PlayerInfoSortGames.Installed:
                    view.CustomSort = new DigitalItem.InstalledSorter();
                    break;

                case ProfileOptionsEnums.PlayerInfoSortGames.LastPlayed:
                    view.CustomSort = new DigitalItem.LastPlayedSorter();
                    break;

                case ProfileOptionsEnums.PlayerInfoSortGames.MostPlayed:
                    view.CustomSort = new DigitalItem.PlayDurationSorter();
                    break;

                // Any sort value not listed above falls back to name order.
                default:
                    view.CustomSort = new DigitalItem.NameSorter();
                    break;
            }

            view.Refresh();
        }

        #region Event Handlers

        /// <summary>
        /// Handles the Loaded event of the GamesListMine control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void GamesListMine_Loaded(object sender, RoutedEventArgs e)
        {            
            HookEvents(true);
            EnsureVisibleRecord(UIEvents.SelectedFileID);
        }


        /// <summary>
        /// Ensures that the specified file ID is visible.
        /// </summary>
        /// <param name="fileID">The file ID.</param>
        /// <returns>
        /// <c>true</c> if selected the corresponding file ID, <c>false</c> if fell back to the first downloading item.
        /// </returns>
        public bool EnsureVisibleRecord(int fileID)
        {
            // listview.Items is the filtered, sorted view, so only game items are searched.
            DigitalItem item = null;
            foreach (DigitalItem digitem in listview.Items)
            {
                if (digitem.Matches(fileID))
                {
                    listview.SelectedItem = digitem;
                    listview.ScrollIntoView(digitem);
                    // Only an exact match switches the home window to the My Games tab; the
                    // fallback does not.
                    ApplicationState.Instance.ProfileOptions.HomeWindowTab = ProfileOptionsEnums.HomeWindowTab.MyGames;
                    return true;
                }
                else      //just grab the first downloading item
                {
                    if ((item == null) && (digitem.Record != null) && (digitem.Record.State != DownloadState.dsFinished))
                    {
                        // Only the first non-Ready item in view order is kept.
                        item = digitem;
                    }
                }
            }
            // With no match and nothing downloading, item is null and the selection is cleared.
            listview.SelectedItem = item;
            listview.ScrollIntoView(item);

            return false;
        }

        /// <summary>
        /// Handles the Unloaded event of the GamesListMine control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void GamesListMine_Unloaded(object sender, RoutedEventArgs e)
        {
            HookEvents(false);
        }


        /// <summary>
        /// Hooks/unhooks all necessary events.
        /// </summary>
        /// <param name="enable">if set to <c>true</c> hook the events, else unhook the events.</param>
        private void HookEvents(bool enable)
        {            
            if (enable)
            {
                // Handlers go on the collection and on each existing item. Items added or removed
                // later are tracked in Items_CollectionChanged.
                UIEvents.ShowDownloads += new UIEvents.ShowDownloadsEventHandler(UIEvents_ShowDownloads);
                _digitalLibrary.Items.CollectionChanged += new NotifyCollectionChangedEventHandler(Items_CollectionChanged);
                foreach (DigitalItem item in _digitalLibrary.Items)
                {
                    item.PropertyChanged += new PropertyChangedEventHandler(item_PropertyChanged);
                }
            }
            else
            {                
                // Removing a new delegate instance works because delegates compare equal by target
                // and method.
                UIEvents.ShowDownloads -= new UIEvents.ShowDownloadsEventHandler(UIEvents_ShowDownloads);
                _digitalLibrary.Items.CollectionChanged -= new NotifyCollectionChangedEventHandler(Items_CollectionChanged);
                foreach (DigitalItem item in _digitalLibrary.Items)
                {
                    item.PropertyChanged -= new PropertyChangedEventHandler(item_PropertyChanged);
                }
            }
        }

        private void UIEvents_ShowDownloads(object sender, EventArgs e)
        {
            EnsureVisibleRecord(UIEvents.SelectedFileID);            
        }

        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            DigitalItem dlitem;
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (object newItem in e.NewItems)
                    {
                        dlitem = (DigitalItem)newItem;
                        dlitem.PropertyChanged += new PropertyChangedEventHandler(item_PropertyChanged);
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (object oldItem in e.OldItems)
                    {
                        dlitem = (DigitalItem)oldItem;
                        dlitem.PropertyChanged -= new PropertyChangedEventHandler(item_PropertyChanged);
                    }
                    break;

                // A Reset usually carries no item lists, hence the null checks.
                case NotifyCollectionChangedAction.Reset:
                    if (e.NewItems != null)
                    {
                        foreach (object newItem in e.NewItems)
                        {
                            dlitem = (DigitalItem)newItem;
                            dlitem.PropertyChanged += new PropertyChangedEventHandler(item_PropertyChanged);
                        }
                    }
                    if (e.OldItems != null)
                    {
                        foreach (object oldItem in e.OldItems)
                        {
                            dlitem = (DigitalItem)oldItem;
                            dlitem.PropertyChanged -= new PropertyChangedEventHandler(item_PropertyChanged);
                        }
                    }
                    break;
            }
        }

        private void item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any item property change refreshes the whole view so filter and sort see the new
            // values. Only a ServiceItem change reselects.
            RefreshFilter();

            if (e.PropertyName == "ServiceItem") EnsureVisibleRecord(UIEvents.SelectedFileID);
        }

        #endregion

        #region Helper Methods

        private ListCollectionView getCollectionView()
        {
            // The resource indexer yields null while the key is not present.
            if (this.Resources["collectionView"] != null)
            {
                return (ListCollectionView)((CollectionViewSource)this.Resources["collectionView"]).View;
            }
            else
                return null;
        }

        /// <summary>
        /// Manually invokes a filter update due to some display setting change.
        /// </summary>
        private void RefreshFilter()
        {
            // it's possible that the resources haven't loaded yet, so return to prevent a crash
            ListCollectionView view = getCollectionView();
            if (view != null)
                view.Refresh();
        }

        #endregion

        #region Command Events

        /// <summary>
        /// Handles the Click event of the profile game stats link.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void ProfileGameStats_Click(object sender, EventArgs e)
        {
            // The stats Hyperlink is a content element, not a FrameworkElement. Its DataContext
            // comes from the item template.
            FrameworkContentElement element = sender as FrameworkContentElement;
            if (element == null) return;

            DigitalItem item = element.DataContext as DigitalItem;
            if (item == null) return;

            HomeWindow.ShowProfileGameStats(item.ServiceItem.Service.ID, ApplicationState.Instance.Connection.ConnectedProfile.ID);
        }

        #endregion

        #region Event Handlers

        private void filterGames(object sender, FilterEventArgs e)
        {
            // Only DigitalItems flagged as games are listed.
            DigitalItem item = e.Item as DigitalItem;
            if (item != null)
                e.Accepted = item.IsGame;
            else
                e.Accepted = false; // not sure what it is, but remove it from the list
        }

        private void autoSelect_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hover selection is skipped while the home window is inactive, so it does not take
            // focus away.
            if (!Comrade.UI.WPF.HomeWindow.Instance.IsActive) return;

            // sender is the template's Border; walk up to its ListViewItem container.
            ListViewItem lvi = (ListViewItem)WpfHelper.FindAncestor(sender as DependencyObject, typeof(ListViewItem));
            if (lvi == null) return;

            ListView control = (ListView)WpfHelper.FindAncestor(lvi, typeof(ListView));

            if (control == null || lvi.DataContext == null) return;

            // Compared first so selection and focus are not set again when already in place.
            if (control.SelectedItem != lvi.DataContext)
                control.SelectedItem = lvi.DataContext;

            if (!lvi.IsFocused)
                lvi.Focus();
        }

        private void sortChanged(object sender, SelectionChangedEventArgs e)
        {
            // sort reads the choice back from ProfileOptions, which the combo box's two-way
            // binding writes.
            sort();
        }

        #endregion

        private void ShowKeys_Click(object sender, RoutedEventArgs e)
        {            
            ShowKeysCommand.ShowKeys(sender as Control);
        }

    }
}
