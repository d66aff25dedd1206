namespace Comrade.UI.WPF.Controls
{
    /// <summary>
    /// How a TALRILIXGameInfo shows a game: its medium box art or its icon, alone or with the
    /// rest of the game's information.
    /// </summary>
    public enum TALRILIXGameInfoDisplay
    {
        BoxArtOnlyMedium,
        BoxArtMedium,
        BoxArtOnlyIcon,
        BoxArtIcon
    }
}
