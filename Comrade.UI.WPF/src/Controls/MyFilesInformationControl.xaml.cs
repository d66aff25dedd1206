/*
 * Code-behind for a WPF user control with no logic of its own; InitializeComponent loads its
 * markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using BelbeTia.Core;

namespace Comrade.UI.WPF.Controls
{
    public partial class MyFilesInformationControl : UserControl
    {
        public MyFilesInformationControl()
        {
            InitializeComponent();
        }
    }
}
