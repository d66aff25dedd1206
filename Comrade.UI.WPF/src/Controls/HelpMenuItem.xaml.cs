using System.Windows;
using System.Windows.Controls;

namespace Comrade.UI.WPF.Controls
{
    /// <summary>
    /// Interaction logic for HelpMenuItem.xaml
    /// </summary>
    public partial class HelpMenuItem : FixDisableMenuItem
    {
        /// <summary>
        /// The XAML root element must stay FixDisableMenuItem so it matches this base class.
        /// </summary>
        public HelpMenuItem()
        {
            InitializeComponent();
        }
    }
}
