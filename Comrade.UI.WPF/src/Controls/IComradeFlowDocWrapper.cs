/*
 * Declares a two-value close-mode enum and an interface for wrappers that expose a flow document,
 * report whether it is scrolled to the bottom and scroll it there.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;

namespace Comrade.UI.WPF.Controls
{
    public enum ActionMenuCloseMode
    {
        Window,
        Application
    }

    public interface IComradeFlowDocWrapper
    {
        System.Windows.Documents.FlowDocument Document { get; set; }
        bool IsScrolledToBottom { get; }

        void ScrollToBottom();
    }
}
