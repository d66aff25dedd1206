/*
 * The SmartMatch tabs that ProfileOptions saves as the last shown.
 */
namespace Comrade.SmartMatch
{
    public enum ServerInfoTab : int
    {
        Details = 0, Rules, Players
    }
    public enum SmartMatchTab : int
    {
        /// <summary>
        /// Count comes last, so its value 5 equals the number of lists before it.
        /// </summary>
        Match = 0, Favorites, Recents, Buddies, Redial, Count
    }
}
