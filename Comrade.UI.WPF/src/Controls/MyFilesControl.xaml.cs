/*
 * Lists library items that have a record and are not games, through a filtered and sorted
 * collection view kept as a resource, with per-row download commands. While loaded, it listens to
 * the library's item collection, each item's property changes and the ShowDownloads request, and
 * Unloaded removes these hooks. Any item change reapplies the filter. EnsureVisibleRecord selects
 * a requested file or, failing that, the last unfinished download.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Comrade.DigitalLibrary;
using BelbeTia.Controls.WPF;
using BelbeTia.Downloader;

namespace Comrade.UI.WPF.Controls
{
    public partial class MyFilesControl : UserControl
    {
        public DigitalLibraryManager DigitalLibrary { get { return _digitalLibrary; } }
        /// <summary>
        /// Taken from the application-wide state when the control is created; every hook below
        /// attaches to this one manager.
        /// </summary>
        private DigitalLibraryManager _digitalLibrary = ApplicationState.Instance.DigitalLibraryManager;
        /// <summary>
        /// Snapshot of the selection taken when the context menu opens; it stays null until the
        /// menu first opens.
        /// </summary>
        private IList _selectedItems = null;
        /// <summary>
        /// True when the item last selected by EnsureVisibleRecord is not a game;
        /// item_PropertyChanged uses it to spot that item turning into one.
        /// </summary>
        private bool _isSelectedNotGame = false;

        /// <summary>
        /// Selects the first row if the view already has items. Hooks are made on Loaded so
        /// Unloaded can undo them, and none are made in design mode.
        /// </summary>
        public MyFilesControl()
        {
            this.InitializeComponent();

            if (listview.Items.Count > 0)
            {
                listview.SelectedIndex = 0;
            }

            if (!(bool)GetValue(DesignerProperties.IsInDesignModeProperty))
            {
                this.Loaded += MyFilesControl_Loaded;
                this.Unloaded += MyFilesControl_Unloaded;
            }
        }

        /// <summary>
        /// Each load attaches the hooks, reapplies the saved sort and tries to show the file named
        /// by UIEvents.SelectedFileID.
        /// </summary>
        private void MyFilesControl_Loaded(object sender, RoutedEventArgs e)
        {
            HookEvents(true);
            sort();
            EnsureVisibleRecord(UIEvents.SelectedFileID);
        }
        private void MyFilesControl_Unloaded(object sender, RoutedEventArgs e)
        {
            HookEvents(false);
        }

        /// <summary>
        /// Picks a comparer from the saved sort choice, treating unknown values as Name, then
        /// refreshes the view. It returns without change when the view resource or the profile
        /// options are missing.
        /// </summary>
        public void sort()
        {
            ListCollectionView view = getCollectionView();

            if (view == null || App.State.ProfileOptions == null)
                return;


            switch (App.State.ProfileOptions.PlayerInfoSelectedSortDownloads)
            {
                default:
                case ProfileOptionsEnums.PlayerInfoSortDownloads.Name:
                    {
                        view.CustomSort = new DigitalItem.NameSorter();
                        break;
                    }
                case ProfileOptionsEnums.PlayerInfoSortDownloads.Date:
                    {
                        view.CustomSort = new DigitalItem.DateDownloadedSorter();
                        break;
                    }
                case ProfileOptionsEnums.PlayerInfoSortDownloads.Active:
                    {
                        view.CustomSort = new DigitalItem.ActiveDownloadSorter();
                        break;
                    }
            }
            view.Refresh();
        }

        #region Handle Adding/Removing

        /// <summary>
        /// Hooks the collection and every item present now; items added later are hooked in
        /// Items_CollectionChanged. Calls must pair true with false, or handlers pile up.
        /// </summary>
        private void HookEvents(bool enable)
        {
            if (enable)
            {
                UIEvents.ShowDownloads += UIEvents_ShowDownloads;

                _digitalLibrary.Items.CollectionChanged += Items_CollectionChanged;
                foreach (DigitalItem item in _digitalLibrary.Items)
                {
                    item.PropertyChanged += item_PropertyChanged;
                }
            }
            else
            {
                UIEvents.ShowDownloads -= UIEvents_ShowDownloads;

                _digitalLibrary.Items.CollectionChanged -= Items_CollectionChanged;
                foreach (DigitalItem item in _digitalLibrary.Items)
                {
                    item.PropertyChanged -= item_PropertyChanged;
                }
            }
        }

        #region event Handlers
        void UIEvents_ShowDownloads(object sender, EventArgs e)
        {
            EnsureVisibleRecord(UIEvents.SelectedFileID);
        }

        /// <summary>
        /// Keeps per-item PropertyChanged subscriptions in step with adds and removes to the
        /// collection.
        /// </summary>
        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        foreach (DigitalItem item in e.NewItems)
                        {
                            item.PropertyChanged += item_PropertyChanged;
                        }
                        break;
                    }
                case NotifyCollectionChangedAction.Remove:
                    {
                        foreach (DigitalItem item in e.OldItems)
                        {
                            item.PropertyChanged -= item_PropertyChanged;
                        }
                        break;
                    }
                // A Reset, as the library's Clear at sign-out, carries no item lists.
                case NotifyCollectionChangedAction.Reset:
                    {
                        if (e.NewItems != null)
                        {
                            foreach (DigitalItem item in e.NewItems)
                            {
                                item.PropertyChanged += item_PropertyChanged;
                            }
                        }
                        break;
                    }
            }

        }

        /// <summary>
        /// Any property change may alter whether an item passes filterNonGames or where it sorts,
        /// so the view is refreshed every time. If the selected non-game file becomes a game, the
        /// home window switches to its games view.
        /// </summary>
        void item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is DigitalItem)
            {
                DigitalItem item = (DigitalItem)sender;

                if (_isSelectedNotGame && item.IsGame && item.Matches(UIEvents.SelectedFileID))
                    HomeWindow.ShowGames(null);
            }

            RefreshFilter();
        }
        #endregion

        #endregion

        #region Filtering/Sorting
        /// <summary>
        /// Reads the CollectionViewSource stored under collectionView in the resources of the
        /// element named me; returns null when that resource is absent.
        /// </summary>
        private ListCollectionView getCollectionView()
        {
            if (me.Resources["collectionView"] != null)
            {
                return (ListCollectionView)((CollectionViewSource)me.Resources["collectionView"]).View;
            }
            else
                return null;
        }
        private void RefreshFilter()
        {
            ListCollectionView view = getCollectionView();
            if (view != null) view.Refresh();
        }
        /// <summary>
        /// Walks rows in their current filtered, sorted order. The first match is selected and
        /// scrolled to, the MyFiles tab is set, its game flag is stored, and true is returned.
        /// Otherwise the last unfinished download is selected: with A finished and B and C
        /// downloading, C is chosen and false is returned.
        /// </summary>
        public bool EnsureVisibleRecord(int fileID)
        {
            DigitalItem lastNonFinished = null;

            foreach (DigitalItem item in listview.Items)
            {
                if (item.Matches(fileID))
                {
                    listview.SelectedItem = item;
                    listview.ScrollIntoView(item);
                    ApplicationState.Instance.ProfileOptions.HomeWindowTab = ProfileOptionsEnums.HomeWindowTab.MyFiles;
                    _isSelectedNotGame = !item.IsGame;
                    return true;
                }
                else if (item.Record != null && item.Record.State != Record.DownloadState.dsFinished)
                    lastNonFinished = item;
            }

            // No match so select the last unfinished item
            listview.SelectedItem = lastNonFinished;
            listview.ScrollIntoView(lastNonFinished);
            return false;
        }

        #endregion

        #region Events
        /// <summary>
        /// Accepts only DigitalItems that have a Record and are not games.
        /// </summary>
        private void filterNonGames(object sender, FilterEventArgs e)
        {
            DigitalItem item = e.Item as DigitalItem;
            if (item != null)
                e.Accepted = item.Record != null && !item.IsGame;
            else
                e.Accepted = false;
        }

        /// <summary>
        /// Each button handler resolves the record behind the clicked element with
        /// DownloadUtils.GetRecord and runs the matching download command on it.
        /// </summary>
        private void checkNow_Click(object sender, RoutedEventArgs e)
        {
            DownloadCommands.CheckAvailable.Execute(DownloadUtils.GetRecord(sender), null);
        }
        private void pause_Click(object sender, RoutedEventArgs e)
        {
            DownloadCommands.PauseToggle.Execute(DownloadUtils.GetRecord(sender), null);
        }
        private void launch_Click(object sender, RoutedEventArgs e)
        {
            DownloadCommands.Launch.Execute(DownloadUtils.GetRecord(sender), null);
        }
        private void OpenFolder_Click(object sender, RoutedEventArgs e)
        {
            DownloadCommands.OpenFolder.Execute(DownloadUtils.GetRecord(sender), null);
        }
        private void retry_Click(object sender, RoutedEventArgs e)
        {
            DownloadCommands.Retry.Execute(DownloadUtils.GetRecord(sender), null);
        }
        private void cancelZip_Click(object sender, RoutedEventArgs e)
        {
            DownloadCommands.UnzipCancel.Execute(DownloadUtils.GetRecord(sender), null);
        }
        /// <summary>
        /// Uses the snapshot taken when the menu opened, so it removes the rows selected at that
        /// moment even if the selection moved since.
        /// </summary>
        private void clearSelected_Click(object sender, RoutedEventArgs e)
        {
            DownloadCommands.RemoveDownload.Execute(_selectedItems, null);
        }
        private void listview_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                DownloadCommands.RemoveDownload.Execute(listview.SelectedItems, null);
            }
        }

        /// <summary>
        /// Installs only the single selected item, not the whole multi-selection.
        /// </summary>
        private void download_Click(object sender, RoutedEventArgs e)
        {
            DownloadCommands.InstallGame.Execute(listview.SelectedItem, null);
        }

        /// <summary>
        /// While the home window is active, hovering selects and focuses the row under the mouse,
        /// found through WpfHelper.FindAncestor. The row is not reselected or refocused when it is
        /// already selected or focused.
        /// </summary>
        private void autoSelect_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (!HomeWindow.Instance.IsActive) return;
            var item = WpfHelper.FindAncestor(sender as DependencyObject, typeof(ListViewItem)) as ListViewItem;
            if (item == null) return;
            var list = WpfHelper.FindAncestor(item, typeof(ListView)) as ListView;
            if (list == null || item.DataContext == null) return;

            if (list.SelectedItem != item.DataContext)
                list.SelectedItem = item.DataContext;

            if (!item.IsFocused)
                item.Focus();
        }

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // Save off the list of the selectedItems, so that we can deal with them if the selection has changed
            _selectedItems = new System.Collections.ArrayList(listview.SelectedItems);
        }

        /// <summary>
        /// Reruns sort, which reads the choice from the profile options rather than from this
        /// event.
        /// </summary>
        private void sortChanged(object sender, SelectionChangedEventArgs e)
        {
            sort();
        }


        #endregion

    }

    /// <summary>
    /// Picks a template from the lower-cased value text: each of two keywords maps to one template,
    /// the later check wins if both appear, and other text gives null. With no open windows it
    /// returns UnsetValue.
    /// </summary>
    [ValueConversion(typeof(string), typeof(ControlTemplate))]
    public class UrlToTemplateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (Application.Current.Windows.Count == 0) return DependencyProperty.UnsetValue;

            string val = value.ToString().ToLower();

            ControlTemplate template = null;

            if (val.Contains("fileplanet"))
                template = Application.Current.Windows[0].FindResource("FilePlanetImage") as ControlTemplate;
            if (val.Contains("direct2drive"))
                template = Application.Current.Resources.FindName("TALRILIXImage") as ControlTemplate;

            return template;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
