using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.Windows.Forms;

using BelbeTia.Core;
using BelbeTia.Core.Configuration;
using BelbeTia.Core.Diagnostics;
using BelbeTia.Services;
using Comrade.ProfileOptionsEnums;
using Comrade.Reactions;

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
    /// The signed-in player's options, kept between runs in his own folder (ApplicationState
    /// loads them at sign-in and saves them at sign-out).
    /// </summary>
    public class ProfileOptions : OptionsBase
    {
        private bool _promptBeforeLogOff = true;
        private GameSortOption _gameSort = GameSortOption.Alphabetical;
        private GameListViewOption _gameListView = GameListViewOption.Icon;
        private bool _buddyListSplitterSwap;
        private bool _buddyListSplitterLocked;
        private double _buddyListSplitterPos = -1;
        private bool _collectOfflineBuddies;
        private HomeWindowTab _homeWindowTab = HomeWindowTab.MyGames;
        private readonly ProfileServiceOptionsList _serviceOptions = new ProfileServiceOptionsList();
        private bool _smartMatchShowCriteria;
        private int _lastSmartMatchServiceID;
        private int _redialNotify = 1;
        private int _redialOpenSlotJoin = 1;
        private string _downloadFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Comrade Downloads");
        private string _gameInstallFolder = string.Empty;
        private bool _pauseAll;
        private bool _showStatusWindow = true;
        private bool _showStatusWindowOnlyWhenMinimized;
        private readonly BuddyOptionsCollection _buddyOptions = new BuddyOptionsCollection();
        private int _chatSizeW = -1;
        private int _chatSizeH = -1;
        private int _chatSplitterPos = -1;
        private bool _chatShowTimes;
        private bool _chatShowNames = true;
        private bool _chatOneLine;
        private bool _autoIncludeChatHistory = true;
        private bool _chatUseSkinStyles = true;
        private ChatStyles _chatStyles;
        private MessageKeys _sendMessageKey = MessageKeys.Enter;
        private NoticeRecord _nvidiaDriverNotice = new NoticeRecord();
        private PlayerInfoSortGames _playerInfoSelectedSortGames = PlayerInfoSortGames.Common;
        private PlayerInfoSortGames _playerInfoSelectedSortMyGames = PlayerInfoSortGames.Name;
        private PlayerInfoSortDownloads _playerInfoSelectedSortDownloads = PlayerInfoSortDownloads.Active;
        private MetaData.DataItems _sharedDataItems;
        private bool _enableBuddySync;

        /// <summary>
        /// The options saved in <paramref name="file"/>; the defaults when there are none or they
        /// cannot be read.
        /// </summary>
        public static ProfileOptions Load(string file)
        {
            if (File.Exists(file))
            {
                try
                {
                    return (ProfileOptions)Serializer.XmlDeserialize(file, typeof(ProfileOptions));
                }
                catch (InvalidOperationException ex)
                {
                    Log.Warning("The profile options could not be read: " + file, ex);
                }
            }
            return new ProfileOptions();
        }

        public void Save(string file)
        {
            Serializer.XmlSerialize(file, this);
        }

        /// <summary>
        /// Asks before signing out while a download runs.
        /// </summary>
        public bool PromptBeforeLogOff
        {
            get { return _promptBeforeLogOff; }
            set { Set(ref _promptBeforeLogOff, value, "PromptBeforeLogOff"); }
        }

        /// <summary>
        /// The order of the games list.
        /// </summary>
        public GameSortOption GameSort
        {
            get { return _gameSort; }
            set { Set(ref _gameSort, value, "GameSort"); }
        }

        public GameListViewOption GameListView
        {
            get { return _gameListView; }
            set { Set(ref _gameListView, value, "GameListView"); }
        }

        /// <summary>
        /// The buddy list window shows the comrades above the games.
        /// </summary>
        public bool BuddyListSplitterSwap
        {
            get { return _buddyListSplitterSwap; }
            set { Set(ref _buddyListSplitterSwap, value, "BuddyListSplitterSwap"); }
        }

        public bool BuddyListSplitterLocked
        {
            get { return _buddyListSplitterLocked; }
            set { Set(ref _buddyListSplitterLocked, value, "BuddyListSplitterLocked"); }
        }

        /// <summary>
        /// The height of the buddy list window's top row; negative for the window's own.
        /// </summary>
        public double BuddyListSplitterPos
        {
            get { return _buddyListSplitterPos; }
            set { Set(ref _buddyListSplitterPos, value, "BuddyListSplitterPos"); }
        }

        public bool CollectOfflineBuddies
        {
            get { return _collectOfflineBuddies; }
            set { Set(ref _collectOfflineBuddies, value, "CollectOfflineBuddies"); }
        }

        /// <summary>
        /// The page the home window opens on.
        /// </summary>
        public HomeWindowTab HomeWindowTab
        {
            get { return _homeWindowTab; }
            set { Set(ref _homeWindowTab, value, "HomeWindowTab"); }
        }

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
        /// The tab of a server's information shown last in SmartMatch.
        /// </summary>
        public SmartMatch.ServerInfoTab ServerInfoTab { get; set; }

        /// <summary>
        /// SmartMatch shows its search criteria.
        /// </summary>
        public bool SmartMatchShowCriteria
        {
            get { return _smartMatchShowCriteria; }
            set { Set(ref _smartMatchShowCriteria, value, "SmartMatchShowCriteria"); }
        }

        /// <summary>
        /// The game SmartMatch showed last; 0 for none.
        /// </summary>
        public int LastSmartMatchServiceID
        {
            get { return _lastSmartMatchServiceID; }
            set { Set(ref _lastSmartMatchServiceID, value, "LastSmartMatchServiceID"); }
        }

        /// <summary>
        /// 1: the user is asked before a redialled server is joined.
        /// </summary>
        public int RedialNotify
        {
            get { return _redialNotify; }
            set { Set(ref _redialNotify, value, "RedialNotify"); }
        }

        /// <summary>
        /// How many slots a redialled server must have open to be joined.
        /// </summary>
        public int RedialOpenSlotJoin
        {
            get { return _redialOpenSlotJoin; }
            set { Set(ref _redialOpenSlotJoin, value, "RedialOpenSlotJoin"); }
        }

        /// <summary>
        /// Where downloads are saved.
        /// </summary>
        public string DownloadFolder
        {
            get { return _downloadFolder; }
            set { Set(ref _downloadFolder, value, "DownloadFolder"); }
        }

        /// <summary>
        /// Where games are installed, for the installers that take it; empty for their own choice.
        /// </summary>
        public string GameInstallFolder
        {
            get { return _gameInstallFolder; }
            set { Set(ref _gameInstallFolder, value, "GameInstallFolder"); }
        }

        /// <summary>
        /// The user paused all downloads: new ones are held paused too.
        /// </summary>
        public bool PauseAll
        {
            get { return _pauseAll; }
            set { Set(ref _pauseAll, value, "PauseAll"); }
        }

        /// <summary>
        /// Alerts pop up as toasts.
        /// </summary>
        public bool ShowStatusWindow
        {
            get { return _showStatusWindow; }
            set { Set(ref _showStatusWindow, value, "ShowStatusWindow"); }
        }

        public bool ShowStatusWindowOnlyWhenMinimized
        {
            get { return _showStatusWindowOnlyWhenMinimized; }
            set { Set(ref _showStatusWindowOnlyWhenMinimized, value, "ShowStatusWindowOnlyWhenMinimized"); }
        }

        /// <summary>
        /// The chat window of each buddy, by his profile ID.
        /// </summary>
        public BuddyOptionsCollection BuddyOptions
        {
            get { return _buddyOptions; }
        }

        /// <summary>
        /// The size of a new chat window; -1 for the window's own.
        /// </summary>
        public int ChatSizeW
        {
            get { return _chatSizeW; }
            set { Set(ref _chatSizeW, value, "ChatSizeW"); }
        }

        public int ChatSizeH
        {
            get { return _chatSizeH; }
            set { Set(ref _chatSizeH, value, "ChatSizeH"); }
        }

        /// <summary>
        /// The height of a new chat window's input box; -1 for the window's own.
        /// </summary>
        public int ChatSplitterPos
        {
            get { return _chatSplitterPos; }
            set { Set(ref _chatSplitterPos, value, "ChatSplitterPos"); }
        }

        public bool ChatShowTimes
        {
            get { return _chatShowTimes; }
            set { Set(ref _chatShowTimes, value, "ChatShowTimes"); }
        }

        public bool ChatShowNames
        {
            get { return _chatShowNames; }
            set { Set(ref _chatShowNames, value, "ChatShowNames"); }
        }

        /// <summary>
        /// A chat message shows on the line of its sender's name.
        /// </summary>
        public bool ChatOneLine
        {
            get { return _chatOneLine; }
            set { Set(ref _chatOneLine, value, "ChatOneLine"); }
        }

        /// <summary>
        /// A chat window opens with the earlier messages of the buddy.
        /// </summary>
        public bool AutoIncludeChatHistory
        {
            get { return _autoIncludeChatHistory; }
            set { Set(ref _autoIncludeChatHistory, value, "AutoIncludeChatHistory"); }
        }

        /// <summary>
        /// Chats take their look from the skin; else from ChatStyles.
        /// </summary>
        public bool ChatUseSkinStyles
        {
            get { return _chatUseSkinStyles; }
            set { Set(ref _chatUseSkinStyles, value, "ChatUseSkinStyles"); }
        }

        /// <summary>
        /// The look of chats when they do not take the skin's (nothing edits it, so it is not saved).
        /// </summary>
        [XmlIgnore]
        public ChatStyles ChatStyles
        {
            get { return _chatStyles ?? (_chatStyles = new ChatStyles()); }
            set { Set(ref _chatStyles, value, "ChatStyles"); }
        }

        /// <summary>
        /// The key that sends a chat message.
        /// </summary>
        public MessageKeys SendMessageKey
        {
            get { return _sendMessageKey; }
            set { Set(ref _sendMessageKey, value, "SendMessageKey"); }
        }

        /// <summary>
        /// Whether the user saw or dismissed the display driver alert.
        /// </summary>
        public NoticeRecord NvidiaDriverNotice
        {
            get { return _nvidiaDriverNotice; }
            set { Set(ref _nvidiaDriverNotice, value, "NvidiaDriverNotice"); }
        }

        /// <summary>
        /// The order of another player's games.
        /// </summary>
        public PlayerInfoSortGames PlayerInfoSelectedSortGames
        {
            get { return _playerInfoSelectedSortGames; }
            set { Set(ref _playerInfoSelectedSortGames, value, "PlayerInfoSelectedSortGames"); }
        }

        /// <summary>
        /// The order of the user's own games.
        /// </summary>
        public PlayerInfoSortGames PlayerInfoSelectedSortMyGames
        {
            get { return _playerInfoSelectedSortMyGames; }
            set { Set(ref _playerInfoSelectedSortMyGames, value, "PlayerInfoSelectedSortMyGames"); }
        }

        public PlayerInfoSortDownloads PlayerInfoSelectedSortDownloads
        {
            get { return _playerInfoSelectedSortDownloads; }
            set { Set(ref _playerInfoSelectedSortDownloads, value, "PlayerInfoSelectedSortDownloads"); }
        }

        /// <summary>
        /// What of his data the user shows other players.
        /// </summary>
        public MetaData.DataItems SharedDataItems
        {
            get { return _sharedDataItems; }
            set { Set(ref _sharedDataItems, value, "SharedDataItems"); }
        }

        /// <summary>
        /// Look for players among the contacts of the user's other messengers.
        /// </summary>
        public bool EnableBuddySync
        {
            get { return _enableBuddySync; }
            set { Set(ref _enableBuddySync, value, "EnableBuddySync"); }
        }

        private void Set<T>(ref T field, T value, string name)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return;
            field = value;
            OnPropertyChanged(name);
        }
    }
}
