/*
 * A dialog for sending a buddy request, with a message and a target group, to the profile whose ID
 * is passed in. While the window is loaded, it listens to the connection's error event and profile
 * collection and refreshes the Request button and group list on each. The handlers are attached on
 * Loaded and removed on Unloaded, so the shared connection stops calling a closed window. Sending
 * picks or creates a group, sends the request, adds the profile to that group if it is missing,
 * and closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Collections.Specialized;
using BelbeTia.Presence;
using BelbeTia.Controls.WPF;
using gui = Comrade.UI.WPF;
using Properties = Comrade.Properties;
using BelbeTia.Core.Reactions;
using BelbeTia.Core;

namespace Comrade.UI.WPF
{
    /// <summary>
    /// Interaction logic for RequestComradeWindow.xaml
    /// </summary>
    public partial class RequestComradeWindow : SkinnedWindow, INotifyPropertyChanged
    {
        //======================================================================
        // Class Implementation
        //======================================================================

        public RequestComradeWindow(int id)
        {
            InitializeComponent();

            // Design-time instances stop here, before touching App.State.
            if ((bool)GetValue(DesignerProperties.IsInDesignModeProperty))
                return;

            // remember the ID of hte person we are sending the request to.
            Profile = App.State.Connection.GetProfile(id);

            // Subscribing on Loaded rather than here pairs each subscription with the removal on
            // Unloaded.
            Loaded +=
                new RoutedEventHandler(RequestComradeWindow_Loaded);

            Unloaded +=
                new RoutedEventHandler(RequestComradeWindow_Unloaded);

            // Limits the message to 1024 characters and a group name typed into the editable box
            // to 32.
            RequestMessageTextBox.MaxLength = 1024;
            AddGroupComboBox.MaxLength = 32;

            // updateDisplay reads Profile.UniqueNick, so GetProfile must return a profile for this
            // to succeed.
            updateDisplay();
        }

        public Profile Profile
        {
            get { return profile; }
            set
            {
                // Assigning the current value raises no notification.
                if ((value == this.profile))
                    return;

                profile = value;
                OnPropertyChanged("Profile");
            }
        }
        private void RequestComradeWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            wireEvents(false);
        }

        private void RequestComradeWindow_Loaded(object sender, RoutedEventArgs e)
        {
            wireEvents(true);
        }

        private void wireEvents(bool connect)
        {
            if (connect)
            {
                App.State.Connection.Error += connection_Error;
                App.State.Connection.Profiles.CollectionChanged += Profiles_CollectionChanged;
            }
            else
            {
                App.State.Connection.Error -= connection_Error;
                App.State.Connection.Profiles.CollectionChanged -= Profiles_CollectionChanged;            
            }
        }

        /// <summary>
        /// Request stays disabled while the message is empty. Each call also refills the group list,
        /// keeping the group the user picked or typed.
        /// </summary>
        private void updateDisplay()
        {
            // Request stays disabled while the message is empty.
            bool enableButtons = true;

            if (RequestMessageTextBox.Text.Length == 0)
                enableButtons = false;

            RequestButton.IsEnabled = enableButtons;
            // This label text later becomes the new buddy entry's name.
            UniqueNickLabel.Text = Profile.UniqueNick;

            FillComboBox();
        }

        /// <summary>
        /// Before Ready, the list is left as it was.
        /// </summary>
        private void FillComboBox()
        {
            // fill the combo box
            if (App.State.ReadyState != ReadyState.Ready) { return; }

            // The current text is saved before Items.Clear so the user's choice survives the
            // rebuild.
            string chosen = AddGroupComboBox.Text;
            AddGroupComboBox.Items.Clear();
            foreach (Item item in ApplicationState.Instance.GroupManager.Items)
            {
                Group currentGroup = item as Group;
                if (currentGroup == null) 
                    continue;

                // Search groups are inserted at index 0, so with several the last one found ends
                // up first. User groups are appended in manager order, and all other groups are
                // left out.
                if (currentGroup is BuddyFilterGroup && ((BuddyFilterGroup)currentGroup).GroupType == BuddyFilterGroup.BuddyGroupType.SearchGroup)
                {
                    AddGroupComboBox.Items.Insert(0, currentGroup.Name);
                }
                else if (currentGroup is UserBuddyGroup)
                {
                    AddGroupComboBox.Items.Add(currentGroup.Name);
                }
            }
            // With nothing chosen, the first entry is selected, which is a search group if one
            // exists. An empty list leaves the box blank.
            if (!String.IsNullOrEmpty(chosen)) AddGroupComboBox.Text = chosen;
            else if (AddGroupComboBox.Items.Count > 0) AddGroupComboBox.SelectedIndex = 0;
        }

        void connection_Error(object sender, EventArgs e)
        {
            updateDisplay();
        }

        void Profiles_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Refreshes only when this window's profile is among the added items.
            if (e.NewItems != null && e.NewItems.Contains(Profile))
                updateDisplay();
        }

        private void sendRequest()
        {
            // Without a connection or before Ready, clicking does nothing and the window stays
            // open.
            if (App.State.Connection == null) return;

            if (App.State.ReadyState != ReadyState.Ready) return;

            Group manager = ApplicationState.Instance.GroupManager;
            String groupName = AddGroupComboBox.Text.Trim();
            Group group = null;
            // An empty name, or one matching any built-in view name case-insensitively, sends the
            // buddy to the first search group in the manager.
            if (String.IsNullOrEmpty(groupName)
                || String.Compare(groupName, Comrade.Properties.Resources.AllGroupName, true) == 0
                || String.Compare(groupName, Comrade.Properties.Resources.OfflineGroupName, true) == 0
                || String.Compare(groupName, Comrade.Properties.Resources.OnlineGroupName, true) == 0
                || String.Compare(groupName, Comrade.Properties.Resources.BigBuddies, true) == 0)
            {
                foreach (Item item in manager.Items)
                {
                    if (item is BuddyFilterGroup && ((BuddyFilterGroup)item).GroupType == BuddyFilterGroup.BuddyGroupType.SearchGroup)
                    {
                        group = (Group)item;
                        break;
                    }
                }
            }

            // Otherwise the group is looked up by name. This also covers built-in names when no
            // search group exists.
            if (group == null)
                group = manager.Items.Find(groupName) as Group;

            // A name that isn't found creates a user group. For example, typing "Raid" with no
            // such group registers a new group named "Raid".
            if (group == null)
            {
                group = new UserBuddyGroup();
                group.Name = groupName;
                manager.Items.Add(group);
            }
            // The request goes out before the local group is updated, and the entry below is added
            // whatever the other side answers.
            App.State.Connection.SendBuddyRequest(Profile.ID, RequestMessageTextBox.Text);

            // Skips the add when the group already holds a buddy with this ID, so repeated
            // requests don't duplicate entries.
            if (group.Find(Profile.ID, typeof(BuddyItem)) == null)
            {
                BuddyItem buddy = new BuddyItem();
                buddy.Name = UniqueNickLabel.Text;
                buddy.ID = Profile.ID;
                group.Items.Add(buddy);
            }
            Close();
        }


        //======================================================================
        // Event handlers
        //======================================================================

        private void RequestMessageTextBox_TextChanged(object sender, EventArgs e)
        {
            // Each keystroke re-evaluates the button and rebuilds the group list.
            updateDisplay();
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when there are no subscribers.
        /// </summary>
        private void OnPropertyChanged(string property)
        {
            if (PropertyChanged == null)
                return;

            PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        #endregion
        //======================================================================
        // Event Handlers
        //======================================================================

        private void RequestButton_Click(object sender, RoutedEventArgs e)
        {
            sendRequest();
        }

        private Profile profile = null;
    }
}
