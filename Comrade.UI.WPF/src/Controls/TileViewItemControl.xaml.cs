/*
 * WPF code-behind that loads its XAML layout and hands a show-keys click to the shared
 * ShowKeysCommand helper.
 */
using System.Windows.Controls;
using static Comrade.UI.WPF.DownloadCommands;

namespace Comrade.UI.WPF.Controls
{
    public partial class TileViewItemControl : UserControl
    {
        public TileViewItemControl()
        {
            InitializeComponent();
        }

        private void ShowKeys_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // A sender that is not a Control arrives as null.
            ShowKeysCommand.ShowKeys(sender as Control);
        }
        

        
    }
}
