namespace Comrade.UI.WPF
{
    /// <summary>
    /// A page of the game store. The program has one store page, the home window's find games
    /// tab, so no page needs a name of its own.
    /// </summary>
    public enum TALRILIXPageOptions
    {
    }
}
