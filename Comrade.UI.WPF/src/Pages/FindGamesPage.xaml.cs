/*
 * Page code-behind whose constructor only loads the XAML-defined content through
 * InitializeComponent.
 */
namespace Comrade.UI.WPF.Pages
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    public partial class FindGamesPage : Page
    {
        public FindGamesPage()
        {
            InitializeComponent();
        }
    }
}
