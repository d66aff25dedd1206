/*
 * Code-behind for a menu item extending FixDisableMenuItem, whose constructor only loads its
 * companion XAML markup.
 */
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.Design;
using System.Windows.Media.Animation;
using IOPath = System.IO.Path;

namespace Comrade.UI.WPF.Controls
{
    public partial class OptionsMenuItem : FixDisableMenuItem
    {
        public OptionsMenuItem()
        {
            // Elements named in the XAML stay null until this call runs.
            InitializeComponent();
        }
    }
}
