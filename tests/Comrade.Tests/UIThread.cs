using System.Threading;
using System.Windows.Forms;

namespace Comrade.Tests
{
    /// <summary>
    /// Brings the completions of the web calls to the test's thread, run while it pumps its messages, as the
    /// program's dispatcher brings them to its UI thread. A test calls Install before its first call; xunit puts its
    /// own context back after the test. Mono's WinForms context is not installed: it posts through a control of the
    /// first thread that used WinForms, which may be another test's.
    /// </summary>
    internal sealed class UIThread : SynchronizationContext
    {
        private readonly Control control = new Control();

        private UIThread()
        {
            if (control.Handle == System.IntPtr.Zero)
                throw new System.InvalidOperationException("no window for the test's thread");
        }

        public static void Install()
        {
            WindowsFormsSynchronizationContext.AutoInstall = false;
            SetSynchronizationContext(new UIThread());
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            control.BeginInvoke(d, state);
        }
    }
}
