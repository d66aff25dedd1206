namespace Comrade.UI.WPF.Pages
{
    /// <summary>
    /// What a SmartMatchPage is opened for, beside the game it is given.
    /// </summary>
    public enum SmartMatchPageOptions
    {
        None
    }
}
