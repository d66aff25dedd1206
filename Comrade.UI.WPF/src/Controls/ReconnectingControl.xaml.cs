/*
 * Gives the reconnecting screen two actions on the shared App.State: the connect button asks the
 * current connection to reconnect, and the hyperlink logs the user off instead.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace Comrade.UI.WPF.Controls
{
    /// <summary>
    /// Interaction logic for ReconnectingControl.xaml
    /// </summary>
    public partial class ReconnectingControl : UserControl
    {
        public ReconnectingControl()
        {
            this.InitializeComponent();
        }

        private void buttonConnect_Click(object sender, RoutedEventArgs e)
        {
            App.State.Connection.Reconnect();
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            App.State.LogOff();
        }
    }
}
