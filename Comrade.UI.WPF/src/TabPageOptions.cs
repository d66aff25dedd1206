namespace Comrade.UI.WPF
{
    /// <summary>
    /// The pages of the home window that Navigation opens by name.
    /// </summary>
    public enum TabPageOptions
    {
        FindGames,
        Playnow
    }
}
