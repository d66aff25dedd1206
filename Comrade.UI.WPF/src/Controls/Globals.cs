using System.Collections.Generic;
using BelbeTia.Presence;

namespace Comrade.UI.WPF.Controls
{
    /// <summary>
    /// What the home controls share: the profile picked in a list, the profile shown, and how the
    /// box art of each game (by its mod name) is shown.
    /// </summary>
    public static class Globals
    {
        private static readonly Dictionary<string, GameProfile> gameProfiles = new Dictionary<string, GameProfile>();

        public static Profile SelectedProfile { get; set; }

        public static Profile Profile { get; set; }

        public static Dictionary<string, GameProfile> GameProfiles
        {
            get { return gameProfiles; }
        }

        public class GameProfile
        {
            public bool LoadBoxArt { get; set; }
        }
    }
}
