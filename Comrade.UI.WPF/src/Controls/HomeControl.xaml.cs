/*
 * Code-behind for a home user control; its constructor only loads the XAML-defined content through
 * InitializeComponent and adds no other behavior.
 */
namespace Comrade.UI.WPF.Controls
{
    using Comrade.UI.WPF;
    using Comrade.UI.WPF.SmartMatch;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Threading;

    public partial class HomeControl : UserControl
    {
        public HomeControl()
        {
            InitializeComponent();
        }
    }
}
