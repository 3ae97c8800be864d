/*
 * Builds the per-game launch settings from a GameID: field initializers supply defaults first,
 * then the constructor's switch overwrites whichever fields the chosen key needs, and properties
 * expose the result, mostly read-only. Fields a case leaves alone keep their defaults, and the
 * auth, game and log server settings stay null unless the case creates them. DataFolderName
 * derives its value from the stored folder name, the game server's host or a fixed legacy host, in
 * that order. The static Instance holds a shared configuration for the rest of the program.
 */
using System.Linq;

namespace QuateVia
{
    /// <summary>
    /// We are building a DLL to enable packaging different build configurations or tests into the game executable.
    /// 
    /// In this DLL, we list the necessary settings such as brand name and game name.
    /// This file is created at game startup, but all scenes are frozen until the game is ready.
    /// This is to make sure that no scene depending on this data will startup before the right information is given.
    /// 
    /// This runs on non-mono DLL, so it is not included in the QuateVia project and won't result as a dependency.
    /// 
    /// </summary>
    public class LaunchConfig
    {
        /// <summary>
        /// Field initializers run before this body, so every assignment below overrides a default;
        /// gameID keeps the exact key passed in, even when several keys share one case.
        /// </summary>
        public LaunchConfig(GameID key)
        {
            gameID = key;
            // Each case sets only part of the fields: a case without a shortDatePattern keeps the
            // pattern of the culture current at construction, one without updateServer keeps the
            // class default, and one without server settings leaves all three null.
            switch (key)
            {
                
                // Cases like this one create the full auth, game and log server triple, so all
                // three server properties are non-null for this key.
                case GameID.EkapeliAlku:
                    brandName = "Ekapeli";
                    gameName = "Ekapeli-Alku";
                    executableName = "Ekapeli-Alku";
                    updateServer = "updates-fi.example";
                    _dataFolderName = "central-server.example";
                    locale = LanguageCode.FI;
                    shortDatePattern = "dd.MM.yyyy";
                    infoURL = "https://central-server.example/info3.xml";
                    _authServerSettings = new ServerSettings("https", "auth-a.example", 443, "authclient");
                    _gameServerSettings = new ServerSettings("https", "game-a.example", 443, "gameclient");
                    _logServerSettings = new ServerSettings("https", "log-a.example", 443, "logclient");
                    break;
                case GameID.SpelEtt:
                    brandName = "Spel-Ett";
                    gameName = "Spel-Ett";
                    executableName = "Spel-Ett";
                    updateServer = "updates-fi.example";
                    _dataFolderName = "central-server.example";
                    locale = LanguageCode.SV_FI;
                    shortDatePattern = "dd.MM.yyyy";
                    infoURL = "https://central-server.example/info3.xml";
                    _authServerSettings = new ServerSettings("https", "auth-a.example", 443, "authclient");
                    _gameServerSettings = new ServerSettings("https", "game-a.example", 443, "gameclient");
                    _logServerSettings = new ServerSettings("https", "log-a.example", 443, "logclient");
                    break;
                // infoURL is not assigned in this case, so it stays null for this key.
                case GameID.EkapeliMaahanmuuttaja:
                    brandName = "Ekapeli";
                    gameName = "Ekapeli-Maahanmuuttaja";
                    executableName = "Ekapeli-Maahanmuuttaja";
                    updateServer = "updates-fi.example";
                    _dataFolderName = "central-server.example";
                    locale = LanguageCode.FI;
                    shortDatePattern = "dd.MM.yyyy";
                    _authServerSettings = new ServerSettings("https", "auth-a.example", 443, "authclient");
                    _gameServerSettings = new ServerSettings("https", "game-a.example", 443, "gameclient");
                    _logServerSettings = new ServerSettings("https", "log-a.example", 443, "logclient");
                    break;
                // Uses its own game and log hosts and sets no shortDatePattern, so dates follow
                // the current culture.
                case GameID.UnitTestGame:
                    brandName = "Ekapeli";
                    gameName = "UnitTestGame";
                    executableName = "UnitTestGame";
                    updateServer = "updates-fi.example";
                    _dataFolderName = "central-server.example";
                    locale = LanguageCode.FI;
                    _authServerSettings = new ServerSettings("https", "auth-a.example", 443, "authclient");
                    _gameServerSettings = new ServerSettings("https", "game-u.example", 443, "gameclient");
                    _logServerSettings = new ServerSettings("https", "log-u.example", 443, "logclient");
                    break;
                // Two labels share one body, so both keys get identical settings; with no server
                // settings created, AuthServerSettings, GameServerSettings and LogServerSettings
                // return null.
                case GameID.EkapeliPrototyyppi:
                case GameID.GraphoLearnFrance2018_2019:
                    brandName = "GraphoLearn";
                    gameName = "GraphoLearn-French";
                    executableName = "GraphoLearn-French";
                    // Because there are different games running against the same common logs server, data dump calls will always get the data of the
                    // developers Ekapeli game instead of the French game, which is pretty useless
                    _dataFolderName = "central-server.example";
                    // UseCommonStorage defaults to false, so only cases that assign true change
                    // it; the explicit false assignments further down leave it as it was.
                    UseCommonStorage = true;
                    locale = LanguageCode.FR;
                    break;
                case GameID.QuateViaNorwegian:
                    brandName = "QuateVia";
                    gameName = "QuateVia-Norwegian";
                    executableName = "QuateVia-Norwegian";
                    _dataFolderName = "data-n.example";
                    UseCommonStorage = true;
                    locale = LanguageCode.NO;
                    break;
                // No updateServer is assigned here, so UpdateServer returns the class default.
                case GameID.GraphoLearnUS2016_2017:
                    brandName = "GraphoLearn";
                    gameName = "GraphoLearn-US Rime";
                    executableName = "GraphoLearn-US Rime";
                    locale = LanguageCode.EN_US;
                    _dataFolderName = "game-b.example";
                    _authServerSettings = new ServerSettings("https", "auth-b.example", 443, "authclient");
                    _gameServerSettings = new ServerSettings("https", "game-b.example", 443, "gameclient");
                    _logServerSettings = new ServerSettings("https", "log-b.example", 443, "logclient");
                    break;
                case GameID.GraphoLearnUK2016_2017:
                    brandName = "GraphoLearn";
                    gameName = "GraphoLearn-English-UK";
                    executableName = "GraphoLearn-UK";
                    locale = LanguageCode.EN;
                    shortDatePattern = "dd/MM/yyyy";
                    _dataFolderName = "game-c.example";
                    _authServerSettings = new ServerSettings("https", "auth-c.example", 443, "authclient");
                    _gameServerSettings = new ServerSettings("https", "game-c.example", 443, "gameclient");
                    _logServerSettings = new ServerSettings("https", "log-c.example", 443, "logclient");
                    break;
                case GameID.GraphoLearnUKPhoneme2017_2018:
                    brandName = "GraphoLearn";
                    gameName = "GraphoLearn-UK-Phoneme";
                    executableName = "GraphoLearn-UKPhoneme";
                    locale = LanguageCode.EN;
                    shortDatePattern = "dd/MM/yyyy";
                    _dataFolderName = "game-d.example";
                    _authServerSettings = new ServerSettings("https", "auth-b.example", 443, "authclient");
                    _gameServerSettings = new ServerSettings("https", "game-d.example", 443, "gameclient");
                    _logServerSettings = new ServerSettings("https", "log-d.example", 443, "logclient");
                    break;
                case GameID.GraphoLearnBrazil2018_2019:
                    brandName = "GraphoLearn";
                    gameName = "GraphoLearn-Brazil";
                    executableName = "GraphoLearn-Brazil";
                    locale = LanguageCode.PT_BR;
                    _dataFolderName = "GraphoLearn-Brazil";
                    _authServerSettings = new ServerSettings("https", "auth-b.example", 443, "authclient");
                    _gameServerSettings = new ServerSettings("https", "game-b.example", 443, "gameclient");
                    _logServerSettings = new ServerSettings("https", "log-b.example", 443, "logclient");
                    break;
                case GameID.GraphoLearnSwissGerman:
                    brandName = "GraphoLearn";
                    gameName = "GraphoLearn-SwissGerman";
                    executableName = "GraphoLearn-SwissGerman";
                    locale = LanguageCode.DE;
                    // No server settings, but the explicit _dataFolderName means DataFolderName
                    // returns the value set here.
                    UseCommonStorage = false;
                    _dataFolderName = "GraphoLearn-SwissGerman";
                    break;
                // Neither _dataFolderName nor server settings are set, so DataFolderName falls
                // through both checks to the fixed legacy host name.
                case GameID.ReadAll:
                    brandName = "ReadAll";
                    gameName = "ReadAll";
                    executableName = "ReadAll";
                    locale = LanguageCode.FI;
                    UseCommonStorage = true;
                    break;
                case GameID.ReadAllNewGame:
                    brandName = "ReadAll";
                    gameName = "ReadAllNewGame";
                    executableName = "ReadAllNewGame";
                    locale = LanguageCode.FI;
                    UseCommonStorage = false;
                    _dataFolderName = "ReadAllData";
                    break;
                // This case and the next share every value except _dataFolderName.
                case GameID.AnalysisTool:     // Ekapeli 1011 Analysis Tool       
                    brandName = "QuateVia";
                    gameName = "AnalysisTool";
                    executableName = "GGAnalysisTool";
                    locale = LanguageCode.EN;
                    _dataFolderName = "localhost";
                    break;
                case GameID.AnalysisToolRemote:
                    brandName = "QuateVia";
                    gameName = "AnalysisTool";
                    executableName = "GGAnalysisTool";
                    locale = LanguageCode.EN;
                    _dataFolderName = "AnalysisTool";
                    break;
                case GameID.SanatreeniC:
                case GameID.SanatreeniD:
                    brandName = "Sanatreeni";
                    // One body serves both keys; this test on key is the only difference, choosing
                    // gameName while every other value is shared.
                    if(key == GameID.SanatreeniC)
                        gameName = "Sanatreeni C";
                    else
                        gameName = "Sanatreeni D";

                    executableName = "Sanatreeni";
                    updateServer = "updates-fi.example";
                    _dataFolderName = "central-server.example";
                    locale = LanguageCode.FI;
                    shortDatePattern = "dd.MM.yyyy";
                    _authServerSettings = new ServerSettings("https", "auth-a.example", 443, "authclient");
                    _gameServerSettings = new ServerSettings("https", "game-e.example", 443, "gameclient");
                    _logServerSettings = new ServerSettings("https", "log-e.example", 443, "logclient");
                    break;
                // Both labels produce identical settings; afterwards only gameID tells the two
                // keys apart.
                case GameID.FlareFi:
                case GameID.Flare:
                    brandName = "Flare";
                    gameName = "Flare";
                    executableName = "Flare";
                    locale = LanguageCode.FI;
                    UseCommonStorage = false;
                    _dataFolderName = "Flare";
                    _authServerSettings = new ServerSettings("https", "auth-a.example", 443, "authclient");
                    _gameServerSettings = new ServerSettings("https", "game-f.example", 443, "gameclient");
                    _logServerSettings = new ServerSettings("https", "log-f.example", 443, "logclient");
                    break;
                // No _dataFolderName here, so DataFolderName returns the host name of the game
                // server settings created below.
                case GameID.MoniLukuFi:
                    brandName = "Monilukutaito";
                    gameName = "Monilukutaito";
                    executableName = "Monilukutaito";
                    locale = LanguageCode.FI;
                    UseCommonStorage = true;
                    _authServerSettings = new ServerSettings("https", "auth-a.example", 443, "authclient");
                    _gameServerSettings = new ServerSettings("https", "game-g.example", 443, "gameclient");
                    _logServerSettings = new ServerSettings("https", "log-g.example", 443, "logclient");
                    break;
                case GameID.GraphoEditorApp2019:
                    brandName = "GraphoLearn";
                    gameName = "GraphoLearnEditable";
                    executableName = "GraphoLearnEditable";
                    locale = LanguageCode.EN;
                    UseCommonStorage = false;
                    _dataFolderName = "GraphoLearnEditable";
                    break;
                case GameID.SelvelixTanzania:
                    brandName = "SelvelixTanzania";
                    gameName = "SelvelixTanzania";
                    executableName = "SelvelixTanzania";
                    locale = LanguageCode.FI;
                    UseCommonStorage = true;
                    break;
                // A key with no case keeps every default: the default names, update server,
                // English locale, current-culture date pattern, null infoURL and null server
                // settings.
                default:
                    break;
            }
        }

        /// <summary>
        /// Default brand for keys whose case does not set one; there is no setter, so only the
        /// constructor changes it.
        /// </summary>
        string brandName = "Ekapeli";
        /// <summary>
        /// This is used for detecting the suited launch configuration.
        /// </summary>
        public GameID gameID { get; private set; }

        /// <summary>
        /// Common storage means we use the data directory also for saving the syncable and backupable files.
        /// Data folder is used for temporary files, logs AND syncable/backupable files (Ekapeli 1011 scenario)
        /// </summary>
        public bool UseCommonStorage { get; set; }

        /// <summary>
        /// Info URL used to read customized help from. 
        /// Setter is needed to allow overriding the default value at
        /// startup.
        /// </summary>
        public string infoURL { get; set; }

        public string BrandName
        {
            get
            {
                return brandName;
            }
        }

        /// <summary>
        /// Default game name for keys the switch does not handle.
        /// </summary>
        string gameName = "TestGame";

        /// <summary>
        /// <para><b>WARNING: This method is for test code only,
        /// and will cause troubles in the build version!</b></para>
        /// Sets the current game ID. By changing ID, this will load
        /// different configuration for external resources, such
        /// as SQLite databases, and will give different game size
        /// etc.
        /// </summary>
        public void SetGameID(GameID id)
        {
            // Only gameID changes; names, locale, server settings and folder name all keep the
            // values chosen for the key given to the constructor.
            gameID = id;
        }

        public string GameName
        {
            get { return gameName; }
        }

        string executableName = "Ekapeli";

        /// <summary>
        /// The name of the executable, used by the
        /// update mechanisms.
        /// </summary>
        public string ExecutableName
        {
            get { return executableName; }
        }

        /// <summary>
        /// Default for every key whose case does not assign updateServer.
        /// </summary>
        string updateServer = "updates.example";

        /// <summary>
        /// The website from which to retrieve the
        /// latest version of GraphoLearn.
        /// </summary>
        public string UpdateServer
        {
            get { return updateServer; }
        }

        private string _dataFolderName;

        /// <summary>
        /// Returns the name of the data folder name.
        /// </summary>
        public string DataFolderName
        {
            // Three-step fallback: a non-empty _dataFolderName wins, then the game server's host
            // name when that setting exists and has one, then a fixed legacy host. Example: a key
            // with game server settings but no folder name returns that server's host.
            get
            {
                if (!string.IsNullOrEmpty(_dataFolderName))
                {
                    return _dataFolderName;
                }

                if (_gameServerSettings != null && !string.IsNullOrEmpty(_gameServerSettings.ServerName))
                {
                    return _gameServerSettings.ServerName;
                }

                // Default name for legacy games
                return "central-server.example";
            }
        }


        /// <summary>
        /// The error and feedback settings come only from these initializers and are the same for
        /// every key; the switch never touches them.
        /// </summary>
        ServerSettings _errorServerSettings = new ServerSettings("https", "central-server.example", 443, "error");

        public ServerSettings ErrorServerSettings
        {
            get { return _errorServerSettings; }
        }

        ServerSettings _feedbackServerSettings = new ServerSettings("https", "central-server.example", 443, "feedback");

        public ServerSettings FeedbackServerSettings
        {
            get { return _feedbackServerSettings; }
        }

        /// <summary>
        /// Null for any key whose case does not create it.
        /// </summary>
        ServerSettings _authServerSettings;

        /// <summary>
        /// Returns the current authserver settings.
        /// </summary>
        public ServerSettings AuthServerSettings
        {
            get { return _authServerSettings; }
        }

        /// <summary>
        /// Besides its own use, its ServerName feeds the second fallback of DataFolderName.
        /// </summary>
        ServerSettings _gameServerSettings;

        /// <summary>
        /// Returns the current gameserver settings.
        /// </summary>
        public ServerSettings GameServerSettings
        {
            get { return _gameServerSettings; }
        }

        ServerSettings _logServerSettings;

        /// <summary>
        /// Returns the current logserver settings.
        /// </summary>
        public ServerSettings LogServerSettings
        {
            get { return _logServerSettings; }
        }

        /// <summary>
        /// Captured from the current thread's culture when the object is built; cases that assign a
        /// pattern replace it.
        /// </summary>
        string shortDatePattern = System.Globalization.DateTimeFormatInfo.CurrentInfo.ShortDatePattern;

        public string ShortDatePattern
        {
            get { return shortDatePattern; }
        }

        /// <summary>
        /// English unless the chosen case picks another language.
        /// </summary>
        LanguageCode locale = LanguageCode.EN;

        public LanguageCode Locale
        {
            get { return locale; }
        }

        /// <summary>
        /// Static and publicly settable; this class never assigns it, so it is null until set.
        /// </summary>
        public static LaunchConfig Instance { get; set; }
    }
}
