/*
 * Holds the list of most-played game entries that the control's markup binds to.
 */
using System.Windows;
using System.Windows.Controls;
using BelbeTia.Core.Diagnostics;
using System.Collections.ObjectModel;

namespace Comrade.UI.WPF.Controls
{
    /// <summary>
    /// Interaction logic for MostPlayedGamesControl.xaml
    /// </summary>
    public partial class MostPlayedGamesControl : System.Windows.Controls.UserControl
    {
        public MostPlayedGamesControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns the collection created with the field below, typed as an ObservableCollection so
        /// bound views update as entries are added or removed.
        /// </summary>
        public ObservableCollection<Comrade.UI.WPF.Util.MostPlayedGameInfo> MostPlayedGames
        {
            get { return _mostPlayedGames; }
        }
        private Comrade.UI.WPF.Util.MostPlayedGameCollection _mostPlayedGames = new Comrade.UI.WPF.Util.MostPlayedGameCollection();
    }
}
