using System.Collections.ObjectModel;

namespace Comrade.UI.WPF.Util
{
    /// <summary>
    /// The most played games, most played first.
    /// </summary>
    public class MostPlayedGameCollection : ObservableCollection<MostPlayedGameInfo>
    {
    }
}
