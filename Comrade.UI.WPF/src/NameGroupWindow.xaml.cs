/*
 * Asks for a new group name and accepts it only when it is not already used. Root must be set
 * before the dialog is used, because both the text box state and the duplicate check read it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using BelbeTia.Controls.WPF;

namespace Comrade.UI.WPF
{
    public partial class NameGroupWindow : SkinnedWindow
    {
        public NameGroupWindow()
        {
            InitializeComponent();
            text.Focus();
        }
		
		Group _root = null;
		public Group Root 
		{
			set {
				_root = value;
				// At 50 or more items in the root the text box is disabled, so no further group
				// name can be entered; 49 items still leaves it enabled.
				text.IsEnabled = _root.Items.Count < 50;
			}
		}
  
        private void ok_Click(object sender, RoutedEventArgs e)
        {
			string newGroupName = text.Text.Trim();
			
			if (_root == null) return;
			 
            // The trimmed name is rejected when the root already finds an item by that name, or
            // when it equals one of the three reserved group names ignoring case.
            if (_root.Items.Find(newGroupName) != null || 
                string.Compare(newGroupName, Comrade.Properties.Resources.AllGroupName, true) == 0 || 
                string.Compare(newGroupName, Comrade.Properties.Resources.OfflineGroupName, true) == 0 || 
                string.Compare(newGroupName, Comrade.Properties.Resources.OnlineGroupName, true) == 0)
            { // invalid name
                MessageBox.Show(Application.Current.MainWindow, 
                    "A group with the name '" + newGroupName + "' already exists.  Please enter a different name.",
					"Duplicate Name", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
			 
            this.DialogResult = true;
			this.Close();
        }       
    }
}
