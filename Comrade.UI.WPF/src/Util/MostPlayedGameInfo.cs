namespace Comrade.UI.WPF.Util
{
    /// <summary>
    /// A game in the list of the most played games.
    /// </summary>
    public class MostPlayedGameInfo
    {
    }
}
