/*
 * Code-behind for a user control whose constructor only loads its XAML-defined content through
 * InitializeComponent.
 */
namespace Comrade.UI.WPF.Controls
{
    using Comrade.UI.WPF.Pages;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;

    public partial class BuddyControl : UserControl
    {
        public BuddyControl()
        {
            InitializeComponent();
        }
    }
}
