/*
 * Names the two tabs: Search and BuddySync.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Comrade.UI.WPF.Pages;

namespace Comrade.UI.WPF
{
    public enum FindComradeActiveTab
    {
        Search,
        BuddySync
    }
}
