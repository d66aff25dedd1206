using System.Xml.Serialization;
using System.Windows.Forms;

namespace Comrade
{
    namespace ProfileOptionsEnums
    {
        /// <summary>
        /// determines Home Window target tabpage
        /// </summary>
        public enum HomeWindowTab
        {
            /// <summary>
            /// Values are explicit, so reordering or inserting members keeps each tab's stored
            /// number; new tabs should take the next unused value.
            /// </summary>
            MyGames = 0,
            MyFiles = 1,
            TALRILIXStore = 2,
            Profiles = 3,
            SmartMatch = 4,
        }
        /// <summary>
        /// Options for sorting games list in Player Info Games page
        /// </summary>
        public enum PlayerInfoSortGames
        {
            /// <summary>
            /// Only Common is pinned to 0; the rest count up from it, so inserting a member shifts
            /// every later stored value.
            /// </summary>
            Common = 0, Name, LastPlayed, MostPlayed, Installed, Active,


        }

        /// <summary>
        /// Options for sorting downloads list in Player Info Downloads page
        /// </summary>
        public enum PlayerInfoSortDownloads
        {
            Active = 0, Date, Name
        }
        /// <summary>
        /// ViewMode options for Home Window MyGames page
        /// </summary>
        public enum ViewMode
        {
            List = 0, Tile
        }
    }

    /// <summary>
    /// The signed-in player's options.
    /// </summary>
    public class ProfileOptions
    {
        private readonly ProfileServiceOptionsList _serviceOptions = new ProfileServiceOptionsList();

        /// <summary>
        /// The folder games install to (each in a folder of its name); empty for the installers' own.
        /// </summary>
        public string GameInstallFolder { get; set; }

        /// <summary>
        /// The options of each game.
        /// </summary>
        public ProfileServiceOptionsList ServiceOptions
        {
            get { return _serviceOptions; }
        }

        /// <summary>
        /// The SmartMatch list shown last.
        /// </summary>
        public SmartMatch.SmartMatchTab LastSmartMatchTab { get; set; }

        /// <summary>
        /// SmartMatch shows its search criteria.
        /// </summary>
        public bool SmartMatchShowCriteria { get; set; }
    }
}
