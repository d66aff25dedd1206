using System.Windows.Controls;

namespace Comrade.UI.WPF.Controls
{
    public partial class GameFilesMineInformationControl : UserControl
    {
        public GameFilesMineInformationControl()
        {
            // Loads the XAML; talrilix_Logo and other named elements are null before this.
            InitializeComponent();
        }
    }
}
