namespace Comrade.UI.WPF
{
    /// <summary>
    /// Opens the home window's pages from controls that are not in it.
    /// </summary>
    public static class Navigation
    {
        /// <summary>
        /// Both pages, the games to find and those to play now, are the find games tab.
        /// </summary>
        public static void NavigateToSubPage(TabPageOptions page)
        {
            HomeWindow.ShowFindGames();
        }

        /// <summary>
        /// The store is the find games tab.
        /// </summary>
        public static void NavigateToTALRILIXPage(TALRILIXPageOptions page)
        {
            HomeWindow.ShowFindGames();
        }
    }
}
