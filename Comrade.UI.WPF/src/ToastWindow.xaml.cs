using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using BelbeTia.Controls.WPF;
using BelbeTia.Core.Reactions;
using System.Windows.Media.Animation;
using System.ComponentModel;

namespace Comrade.UI.WPF
{
    // Interaction logic for ToastWindow.xaml
    public partial class ToastWindow : Window
    {
        /// <summary>
        /// Raised by RaiseReanimate to restart the fade through the Timeline2 trigger in XAML.
        /// </summary>
        public static readonly RoutedEvent ReanimateEvent = EventManager.RegisterRoutedEvent(
            "Reanimate", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FrameworkElement));

        public event RoutedEventHandler Reanimate
        {
            add { AddHandler(ReanimateEvent, value); }
            remove { RemoveHandler(ReanimateEvent, value); }
        }

        private Storyboard showStoryboard;
        private Storyboard reanimateStoryboard;

        private BelbeTia.Core.Reactions.Notices notices;

        public Notices Notices { get { return notices; } }

        public ToastWindow()
        {
            this.notices = new Notices();
            this.InitializeComponent();

            // attach a storyboard event so we will properly close
            showStoryboard = (Storyboard)this.Resources["Timeline1"];
            // The window closes when either fade storyboard finishes, so the toast closes itself.
            if ( showStoryboard != null ) showStoryboard.Completed += new EventHandler(storyboard_Completed); 

            reanimateStoryboard = (Storyboard)this.Resources["Timeline2"];
            if (reanimateStoryboard != null) reanimateStoryboard.Completed += new EventHandler(storyboard_Completed); 
        }

        public void RaiseReanimate()
        {
            RoutedEventArgs args = new RoutedEventArgs(ReanimateEvent);
            RaiseEvent(args);
        }

        /// <summary>
        /// Shows the window without activating it, unless a game is running.
        /// </summary>
        public void ShowToast()
        {
            // we do not show this window if a game is running
            IntPtr gameWindow = WpfHelper.FindGameWindow();
            // While a game window is present the toast is closed without being shown.
            if (gameWindow != IntPtr.Zero)
            {
                Close();
                return;
            }

            // always raise above other windows, showInActiveTopmost its a top most window
            // so add in the topmost property
            this.Topmost = true;
            // Shows the window without taking focus from the active application.
            this.ShowNoActivate();   
        }

        /// <summary>
        /// Clean up when closing
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            // Unhooks from the shared resource storyboards so they no longer call into this window
            // after it closes.
            if (showStoryboard != null) showStoryboard.Completed -= new EventHandler(storyboard_Completed);
            if (reanimateStoryboard != null) reanimateStoryboard.Completed -= new EventHandler(storyboard_Completed);
        }

        private void storyboard_Completed(object sender, EventArgs e)
        {
            // Notices are cleared before closing so nothing stays held when the fade ends.
            notices.Clear();
            Close();
        }

        /// <summary>
        /// Close window and fire off notice
        /// </summary>
        private void buttonClose_Click(object sender, EventArgs e)
        {
            // The VS Editor ignnores the WeakEvent system and just seems to call the method, obviously it doesnt make sense
            // so we need todo this test 
            if (sender is FrameworkElement)
            {
                FrameworkElement element = (FrameworkElement)sender;
                if (element.DataContext is INotice)
                {
                    INotice notice = (INotice)element.DataContext;
                    if (Notices.Contains(notice))
                        Notices.Remove(notice);

                    // The window closes only when its last notice is removed.
                    if (Notices.Count == 0)
                        Close();
                    
                }
            }
        }

        private void hyperlink_Click(object sender, EventArgs e)
        {
            // The VS Editor ignnores the WeakEvent system and just seems to call the method, obviously it doesnt make sense
            // so we need todo this test 
            if (sender is FrameworkContentElement)
            {
                FrameworkContentElement element = (FrameworkContentElement)sender;
                if (element.DataContext is INotice)
                {
                    INotice notice = (INotice)element.DataContext;
                    if (Notices.Contains(notice))
                        Notices.Remove(notice);

                    // Closing comes before the notice's action, which is queued on the dispatcher
                    // and runs after this click handler returns.
                    if (Notices.Count == 0)
                        Close();

                    Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new MethodInvoker(notice.Notice));
                }
            }
        }
    }
}
