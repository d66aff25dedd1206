/*
 * Code-behind for a WPF user control whose markup is loaded by InitializeComponent. It exposes one
 * dependency property, Record, which bindings, styles or code can set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using BelbeTia.Downloader;
using BelbeTia.Core;

namespace Comrade.UI.WPF.Controls
{
    public partial class DownloadBarControl : UserControl
    {
        /// <summary>
        /// Registered with empty metadata, so Record defaults to null and has no change callback.
        /// </summary>
        public static readonly DependencyProperty RecordProperty =
            DependencyProperty.Register("Record", typeof(Record), typeof(DownloadBarControl), new FrameworkPropertyMetadata());

        /// <summary>
        /// Bindings and styles bypass this wrapper, so logic added here would not run for them.
        /// </summary>
        public Record Record
        {
            get { return (Record)GetValue(RecordProperty); }
            set { SetValue(RecordProperty, value); }
        }

        public DownloadBarControl()
        {
            InitializeComponent();
        }
    }
}
