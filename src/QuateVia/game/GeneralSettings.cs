using QuateVia;
using QuateVia.levels;
using QuateVia.player.stats;

namespace QuateVia.game
{
    public class GeneralSettings
    {
        public ReadingLevelSetting[] ReadingLevelSettingsAvailable;
            //All reading level settings available for building activities from missions in startmenu
        private bool _isEkapeli;

        public float limitExtraActivitySecondsPerLevel = 0f; //0 = Unlimited

        //Times 
        public float gamePauseTimeoutMins = 30; //If the application reaches this level of inactivity the launcher pauses the game 

        public float autoPauseSeconds = 60; //Automatically pauses the game after this many seconds if player is left idle

        //Init
        private long sessionLevelTimeSeconds = -1;

        //Other settings
        private float _defaultWaitAfterWrong = 1f;
        public bool isGame = true;

        //Constructors

        internal GeneralSettings()
        {
            PlayerDataProcessor = new PlayerDataProcessor();
            // Starts null; readers must handle null until code in this assembly assigns a
            // provider.
            PlayerStatsProvider = null;
        }

        //Functions

        public long SessionLevelTimeSeconds
        {
            // Stays -1 until code in this assembly assigns a value.
            get { return sessionLevelTimeSeconds; }
            internal set { sessionLevelTimeSeconds = value; }
        }

        public string defaultSoundFolder { get; internal set; }

        public string[] letterScreenLetters { get; internal set; }

        public int expirationDays { get; internal set; }

        public float defaultWaitAfterWrong
        {
            get { return _defaultWaitAfterWrong; }
            internal set { _defaultWaitAfterWrong = value; }
        }

        public bool isEkapeli
        {
            get { return _isEkapeli; }
            internal set { _isEkapeli = value; }
        }

        public bool isQuateVia
        {
            // There is no separate flag, so this is always the opposite of isEkapeli and setting
            // isEkapeli changes both.
            get { return !_isEkapeli; }
        }

        public IPlayerStatsProvider PlayerStatsProvider { get; internal set; }

        public PlayerDataProcessor PlayerDataProcessor { get; internal set; }
    }
}
