using System.Windows;
using BelbeTia.Controls.WPF;

namespace Comrade.UI.WPF
{
    /// <summary>
    /// Teamcast: one message to every comrade of a group the user made.
    /// </summary>
    public partial class TeamcastWindow : SkinnedWindow
    {
        private readonly UserBuddyGroup group;

        public TeamcastWindow(UserBuddyGroup group)
        {
            this.group = group;
            InitializeComponent();
            text.Focus();
        }

        public UserBuddyGroup Group
        {
            get { return group; }
        }

        /// <summary>
        /// Sends the text to each comrade in the group, then closes; an empty text sends nothing.
        /// </summary>
        private void send_Click(object sender, RoutedEventArgs e)
        {
            string message = text.Text.Trim();
            if (message.Length == 0)
                return;

            foreach (Item item in group.Items)
            {
                if (item is BuddyItem)
                    ApplicationState.Instance.Connection.SendMessage(item.ID, message);
            }
            Close();
        }
    }
}
