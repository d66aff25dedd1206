/*
 * Holds one lazily created instance of each routed command, exposed through static read-only
 * properties. Each getter builds its command on the first read and returns that same object
 * afterwards, so every menu, button or handler that refers to a command shares one instance.
 * Nothing here runs a command: they only run when their routed events reach an element whose
 * ComradeRoutedCommand.HandleCommands is true.
 */
using BelbeTia.Presence;
using BelbeTia.Services;
using System.Windows.Controls;
using Comrade.SmartMatch;

namespace Comrade.UI.WPF
{
    public static class ComradeCommands
    {
        /// <summary>
        /// Every backing field starts null. Only its own property ever assigns it, on the first
        /// read, and nothing resets it.
        /// </summary>
        private static ArenaChallengeCommand _arenaChallenge = null;
        private static ArenaCompeteCommand _arenaCompete = null;
        private static RequestComradeCommand _requestComrade = null;
        private static BlockBuddyCommand _blockBuddy = null;
        private static DeleteBuddyCommand _deleteBuddy = null;
        private static BrowseAmbassadorsCommand _browseAmbassadors = null;
        private static BrowseGameFilesCommand _browseGameFiles = null;
        private static BrowseGameInfoCommand _browseGameInfo = null;
        private static BrowseUrlCommand _browseUrl = null;
        private static ShowAboutDialogCommand _showAboutDialog = null;
        private static ShowBuddyListCommand _showBuddyList = null;
        private static ShowDetectInstalledGamesCommand _showDetectInstalledGames = null;
        private static ShowEditProfileCommand _showEditProfile = null;
        private static ShowFindGamesCommand _showFindGames = null;
        private static ShowFindComradeCommand _showFindComrade = null;
        private static ShowFirstRunWizardCommand _showFirstRunWizard = null;
        private static ShowGameInfoCommand _showGameInfo = null;
        private static ShowGameOptionsCommand _showGameOptions = null;
        private static ShowGpChatCommand _showGpChat = null;
        private static ShowMyGameStatsCommand _showMyGameStats = null;
        private static ShowOptionsCommand _showOptions = null;
        private static ShowPlayerProfileCommand _showPlayerProfile = null;
        private static ShowReverseBuddiesCommand _showReverseBuddies = null;
        private static ShowSmartMatchCommand _showSmartMatch = null;
        private static ShowSmartMatchFavoritesCommand _showSmartMatchFavorites = null;
        private static ShowSmartMatchRecentsCommand _showSmartMatchRecents = null;
        private static ShowUpdateCheckCommand _showUpdateCheck = null;
        private static ShowWhatsNewCommand _showWhatsNew = null;
        private static ShowFilesCommand _showFiles = null;
        private static ShowGamesCommand _showGames = null;
        private static GoToLocationCommand _goToLocation = null;
        private static HelpCommand _help = null;
        private static AutoJoinCommand _autoJoin = null;
        private static LaunchGameCommand _launchGame = null;
        private static CloseComradeCommand _closeComrade = null;
        private static LogoffCommand _logoff = null;
        private static SetOnlineModeCommand _setOnlineMode = null;
        private static ToggleComradeAutoStartCommand _toggleComradeAutoStart = null;
        private static ReconnectCommand _reconnect = null;

        /// <summary>
        /// Parameter is an int profile ID, which becomes part of a player page address. Any other
        /// value leaves the command disabled.
        /// </summary>
        public static ArenaChallengeCommand ArenaChallenge
        {
            get
            {
                if (_arenaChallenge == null)
                    _arenaChallenge = new ArenaChallengeCommand();
                return _arenaChallenge;
            }
        }

        /// <summary>
        /// Parameter is a Service, whose address comes from ApplicationState.CompeteURL.
        /// Non-Service values disable the command.
        /// </summary>
        public static ArenaCompeteCommand ArenaCompete 
        {
            get
            {
                if (_arenaCompete == null)
                    _arenaCompete = new ArenaCompeteCommand();
                return _arenaCompete;
            }
        }

        /// <summary>
        /// Parameter is a positive int profile ID, a Profile or a Person. A Profile is resolved
        /// through PeopleManager, and ambassadors and current buddies leave the command disabled.
        /// </summary>
        public static RequestComradeCommand RequestComrade
        {
            get
            {
                if (_requestComrade == null)
                    _requestComrade = new RequestComradeCommand();
                return _requestComrade;
            }
        }

        /// <summary>
        /// Parameter is an int profile ID other than -1, and a connection must exist. An existing
        /// buddy goes to the remove/ignore form, and anyone else is ignored at once.
        /// </summary>
        public static BlockBuddyCommand BlockBuddy
        {
            get
            {
                if (_blockBuddy == null)
                    _blockBuddy = new BlockBuddyCommand();
                return _blockBuddy;
            }
        }

        /// <summary>
        /// Parameter is an int profile ID that must appear in the connection's Buddies. Executing
        /// opens the remove/ignore form with false as its flag.
        /// </summary>
        public static DeleteBuddyCommand DeleteBuddy
        {
            get
            {
                if (_deleteBuddy == null)
                    _deleteBuddy = new DeleteBuddyCommand();
                return _deleteBuddy;
            }
        }

        /// <summary>
        /// Takes no parameter and is always enabled; it opens a fixed page.
        /// </summary>
        public static BrowseAmbassadorsCommand BrowseAmbassadors
        {
            get
            {
                if (_browseAmbassadors == null)
                    _browseAmbassadors = new BrowseAmbassadorsCommand();
                return _browseAmbassadors;
            }
        }


        /// <summary>
        /// Parameter is a Service. Its CommonName is URL-escaped before it goes into a search
        /// query, so characters such as &amp; or # stay part of the term.
        /// </summary>
        public static BrowseGameFilesCommand BrowseGameFiles
        {
            get
            {
                if (_browseGameFiles == null)
                    _browseGameFiles = new BrowseGameFilesCommand();
                return _browseGameFiles;
            }
        }

        public static BrowseGameInfoCommand BrowseGameInfo
        {
            get
            {
                if (_browseGameInfo == null)
                    _browseGameInfo = new BrowseGameInfoCommand();
                return _browseGameInfo;
            }
        }

        public static BrowseUrlCommand BrowseUrl
        {
            get
            {
                if (_browseUrl == null)
                    _browseUrl = new BrowseUrlCommand();
                return _browseUrl;
            }
        }



        public static ShowAboutDialogCommand ShowAboutDialog
        {
            get
            {
                if (_showAboutDialog == null)
                    _showAboutDialog = new ShowAboutDialogCommand();
                return _showAboutDialog;
            }
        }

        public static ShowBuddyListCommand ShowBuddyList
        {
            get
            {
                if (_showBuddyList == null)
                    _showBuddyList = new ShowBuddyListCommand();
                return _showBuddyList;
            }
        }

        /// <summary>
        /// Always enabled and ignores its parameter. Its constructor sets its own menu Text, and
        /// executing calls ApplicationState.Instance.ShowDetectForm.
        /// </summary>
        public static ShowDetectInstalledGamesCommand ShowDetectInstalledGames
        {
            get
            {
                if (_showDetectInstalledGames == null)
                    _showDetectInstalledGames = new ShowDetectInstalledGamesCommand();
                return _showDetectInstalledGames;
            }
        }

        public static ShowEditProfileCommand ShowEditProfile
        {
            get
            {
                if (_showEditProfile == null)
                    _showEditProfile = new ShowEditProfileCommand();
                return _showEditProfile;
            }
        }

        /// <summary>
        /// Always enabled; it ignores its parameter and calls HomeWindow.ShowFindGames.
        /// </summary>
        public static ShowFindGamesCommand ShowFindGames
        {
            get
            {
                if (_showFindGames == null)
                    _showFindGames = new ShowFindGamesCommand();
                return _showFindGames;
            }
        }

        /// <summary>
        /// Always enabled, with Ctrl+F added to its input gestures. An optional
        /// FindComradeActiveTab parameter picks the tab after the window is shown.
        /// </summary>
        public static ShowFindComradeCommand ShowFindComrade
        {
            get
            {
                if (_showFindComrade == null)
                    _showFindComrade = new ShowFindComradeCommand();
                return _showFindComrade;
            }
        }

        public static ShowFirstRunWizardCommand ShowFirstRunWizard
        {
            get
            {
                if (_showFirstRunWizard == null)
                    _showFirstRunWizard = new ShowFirstRunWizardCommand();
                return _showFirstRunWizard;
            }
        }

        /// <summary>
        /// Parameter is a Service, an int service ID or a string holding one, all resolved by
        /// ShowGameInfoCommand.GetService. Anything that does not resolve to a Service disables it.
        /// </summary>
        public static ShowGameInfoCommand ShowGameInfo
        {
            get
            {
                if (_showGameInfo == null)
                    _showGameInfo = new ShowGameInfoCommand();
                return _showGameInfo;
            }
        }

        /// <summary>
        /// Always enabled. A parameter that is not a Service reaches ApplicationState.GameOptions
        /// as null.
        /// </summary>
        public static ShowGameOptionsCommand ShowGameOptions
        {
            get
            {
                if (_showGameOptions == null)
                    _showGameOptions = new ShowGameOptionsCommand();
                return _showGameOptions;
            }
        }

        /// <summary>
        /// Parameter is an int profile ID that is either a buddy on the connection or listed in
        /// BigBuddyManager.BigBuddies. Both CanExecute and Execute check this.
        /// </summary>
        public static ShowGpChatCommand ShowGpChat
        {
            get
            {
                if (_showGpChat == null)
                    _showGpChat = new ShowGpChatCommand();
                return _showGpChat;
            }
        }

        /// <summary>
        /// Parameter is resolved by Utils.GetService. It shows that game's stats for the connected
        /// profile.
        /// </summary>
        public static ShowMyGameStatsCommand ShowMyGameStats
        {
            get
            {
                if (_showMyGameStats == null)
                    _showMyGameStats = new ShowMyGameStatsCommand();
                return _showMyGameStats;
            }
        }

        /// <summary>
        /// Always enabled. An OptionsPage parameter selects the page, and anything else opens
        /// OptionsPage.General.
        /// </summary>
        public static ShowOptionsCommand ShowOptions
        {
            get
            {
                if (_showOptions == null)
                    _showOptions = new ShowOptionsCommand();
                return _showOptions;
            }
        }

        /// <summary>
        /// Always enabled. Null means the connected profile, an int or numeric string names another
        /// profile, and other values do nothing.
        /// </summary>
        public static ShowPlayerProfileCommand ShowPlayerProfile
        {
            get
            {
                if (_showPlayerProfile == null)
                    _showPlayerProfile = new ShowPlayerProfileCommand();
                return _showPlayerProfile;
            }
        }

        public static ShowReverseBuddiesCommand ShowReverseBuddies
        {
            get
            {
                if (_showReverseBuddies == null)
                    _showReverseBuddies = new ShowReverseBuddiesCommand();
                return _showReverseBuddies;
            }
        }

        /// <summary>
        /// Parameter is a Service that ApplicationState.Instance.CanQueryGame accepts.
        /// </summary>
        public static ShowSmartMatchCommand ShowSmartMatch
        {
            get
            {
                if (_showSmartMatch == null)
                    _showSmartMatch = new ShowSmartMatchCommand();
                return _showSmartMatch;
            }
        }

        /// <summary>
        /// Same rule as ShowSmartMatch, plus the service's ProfileServers must hold at least one
        /// favorite.
        /// </summary>
        public static ShowSmartMatchFavoritesCommand ShowSmartMatchFavorites
        {
            get
            {
                if (_showSmartMatchFavorites == null)
                    _showSmartMatchFavorites = new ShowSmartMatchFavoritesCommand();
                return _showSmartMatchFavorites;
            }
        }

        /// <summary>
        /// Same rule as ShowSmartMatch, plus the service's ProfileServers must hold at least one
        /// recent entry.
        /// </summary>
        public static ShowSmartMatchRecentsCommand ShowSmartMatchRecents 
        {
            get
            {
                if (_showSmartMatchRecents == null)
                    _showSmartMatchRecents = new ShowSmartMatchRecentsCommand();
                return _showSmartMatchRecents;
            }
        }

        public static ShowUpdateCheckCommand ShowUpdateCheck
        {
            get
            {
                if (_showUpdateCheck == null)
                    _showUpdateCheck = new ShowUpdateCheckCommand();
                return _showUpdateCheck;
            }
        }

        public static ShowWhatsNewCommand ShowWhatsNew
        {
            get
            {
                if (_showWhatsNew == null)
                    _showWhatsNew = new ShowWhatsNewCommand();
                return _showWhatsNew;
            }
        }


        public static ShowFilesCommand ShowFiles
        {
            get
            {
                if (_showFiles == null)
                    _showFiles = new ShowFilesCommand();
                return _showFiles;
            }
        }


        /// <summary>
        /// One of the two commands whose OnExecute receives the whole ExecutedRoutedEventArgs
        /// rather than just the parameter; see ComradeRoutedCommand.HandleExecuted.
        /// </summary>
        public static ShowGamesCommand ShowGames
        {
            get
            {
                if (_showGames == null)
                    _showGames = new ShowGamesCommand();
                return _showGames;
            }
        }

        /// <summary>
        /// The other command that gets the whole ExecutedRoutedEventArgs. It reads both the
        /// parameter and the Name of the source element, and accepts a Location, a ServerData or a
        /// string.
        /// </summary>
        public static GoToLocationCommand GoToLocation
        {
            get
            {
                if (_goToLocation == null)
                    _goToLocation = new GoToLocationCommand();
                return _goToLocation;
            }
        }

        /// <summary>
        /// Ignores its parameter. It is enabled only while App.State can go to the startup
        /// tutorials location.
        /// </summary>
        public static HelpCommand Help
        {
            get
            {
                if (_help == null)
                    _help = new HelpCommand();
                return _help;
            }
        }



        /// <summary>
        /// Same enablement as ShowSmartMatch: a Service that CanQueryGame accepts. Executing hands
        /// it to AutoJoinForm.LaunchAutoJoin.
        /// </summary>
        public static AutoJoinCommand AutoJoin
        {
            get
            {
                if (_autoJoin == null)
                    _autoJoin = new AutoJoinCommand();
                return _autoJoin;
            }
        }

        /// <summary>
        /// Parameter is a Service that ApplicationState.CanLaunchGame accepts when called with the
        /// flags true, false, false.
        /// </summary>
        public static LaunchGameCommand LaunchGame
        {
            get
            {
                if (_launchGame == null)
                    _launchGame = new LaunchGameCommand();
                return _launchGame;
            }
        }

        public static CloseComradeCommand CloseComrade
        {
            get
            {
                if (_closeComrade == null)
                    _closeComrade = new CloseComradeCommand();
                return _closeComrade;
            }
        }

        public static LogoffCommand Logoff
        {
            get
            {
                if (_logoff == null)
                    _logoff = new LogoffCommand();
                return _logoff;
            }
        }

        public static SetOnlineModeCommand SetOnlineMode
        {
            get
            {
                if (_setOnlineMode == null)
                    _setOnlineMode = new SetOnlineModeCommand();
                return _setOnlineMode;
            }
        }

        public static ToggleComradeAutoStartCommand ToggleComradeAutoStart
        {
            get
            {
                if (_toggleComradeAutoStart == null)
                    _toggleComradeAutoStart = new ToggleComradeAutoStartCommand();
                return _toggleComradeAutoStart;
            }
        }

        public static ReconnectCommand Reconnect
        {
            get
            {
                if(_reconnect == null)
                    _reconnect = new ReconnectCommand();
                return _reconnect;
            }
        }
    }
}
