/*
 * Code-behind for a WPF user control that only loads its markup through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Comrade.UI.WPF.Controls
{
    public partial class SelfControl : UserControl
    {
        public SelfControl()
        {
            InitializeComponent();
        }
    }
}
