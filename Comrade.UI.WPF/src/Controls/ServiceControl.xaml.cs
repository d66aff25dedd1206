/*
 * Code-behind for a service user control: the constructor loads the XAML content, and its list box
 * selection-change handler has an empty body.
 */
namespace Comrade.UI.WPF.Controls
{
    using Comrade;
    using Comrade.UI.WPF;
    using BelbeTia.Core;
    using BelbeTia.DWL;
    using BelbeTia.Presence;
    using BelbeTia.Servers;
    using BelbeTia.Services;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Threading;

    public partial class ServiceControl : UserControl
    {
        public ServiceControl()
        {
            InitializeComponent();
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
    }
}
