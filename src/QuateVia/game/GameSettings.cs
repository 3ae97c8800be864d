/*
 * Turns a GameID into the static settings for one game build. LoadSettings first creates the
 * LaunchConfig for the ID, switches the language to its locale and prepares DataStorage from it.
 * It then replaces every settings object with a fresh default instance, and a single switch on the
 * ID overrides individual fields per game or game family. Later calls to the read-only static
 * properties, and to the shortcuts that forward to generalSettings, see whatever the last
 * LoadSettings call built. Because each call rebuilds everything, calling it again for another ID
 * discards the previous game's configuration rather than merging with it.
 */
using UnityEngine;
using QuateVia.levelchooser;
using QuateVia.files;
using QuateVia.levels;
using QuateVia.game.Reward;
using QuateVia.adaptation;
using QuateVia.adaptation.dimension;
using QuateVia.player.alerts;
using QuateVia.player.stats;
using QuateVia.player;

namespace QuateVia.game
{
    /// <summary>
    /// Class for all LaunchConfigs, General and Other Settings
    /// </summary>
    public class GameSettings
    {
        /// <summary>
        /// The instance carries no state: every setting lives in static properties whose setters
        /// are private, so only LoadSettings in this class can replace them.
        /// </summary>
        public GameSettings()
        {
        }

        //Static values
        /// <summary>
        /// The Level selection settings.
        /// </summary>
        public static LevelSelectionSettings levelSelection { get; private set; }
        /// <summary>
        /// The dimension settings.
        /// </summary>
        public static DimensionSettings dimensionSettings { get; private set; }
        /// <summary>
        /// The research settings.
        /// </summary>
        public static ResearchSettings researchSettings { get; private set; }
        /// <summary>
        /// The new player reward.
        /// </summary>
        public static NewPlayerReward newPlayerReward { get; private set; }
        /// <summary>
        /// The player creation.
        /// </summary>
        public static PlayerCreationSettings playerCreation { get; private set; }
        /// <summary>
        /// The card settings.
        /// </summary>
        public static CardSettings cardSettings { get; private set; }
        /// <summary>
        /// The shop settings.
        /// </summary>
        public static ShopSettings shopSettings { get; private set; }
        /// <summary>
        /// The reward settings.
        /// </summary>
        public static RewardSettings rewardSettings { get; private set; }
        /// <summary>
        /// The online settings.
        /// </summary>
        public static OnlineSettings onlineSettings { get; private set; }
        /// <summary>
        /// The text settings.
        /// </summary>
        public static TextSettings textSettings { get; private set; }
        /// <summary>
        /// The logging.
        /// </summary>
        public static LoggingSettings logging { get; private set; }
        /// <summary>
        /// The user interface settings.
        /// </summary>
        public static UISettings uiSettings { get; private set; }
        /// <summary>
        /// The sound settings.
        /// </summary>
        public static SoundSettings soundSettings { get; private set; }
        /// <summary>
        /// The adventure map settings.
        /// </summary>
        public static AdventureMapSettings adventureMapSettings { get; private set; }
        /// <summary>
        /// The general settings.
        /// </summary>
        public static GeneralSettings generalSettings { get; private set; }

        //Static Shortcuts
        /// <summary>
        /// Is the current Game a game or a game tool?
        /// </summary>
        public static bool isGame { get { return generalSettings.isGame; } }
        /// <summary>
        /// Is the current Game ekapeli?
        /// </summary>
        public static bool isEkapeli { get { return generalSettings.isEkapeli; } }
        /// <summary>
        /// Is the current Game a QuateVia game? Also includes GraphoLearn games.
        /// </summary>
        public static bool isQuateVia { get { return generalSettings.isQuateVia; } }
        /// <summary>
        /// The default sound folder.
        /// </summary>
        public static string defaultSoundFolder { get { return generalSettings.defaultSoundFolder; } }
        /// <summary>
        /// The player stats provider.
        /// </summary>
        public static IPlayerStatsProvider PlayerStatsProvider
        {
            // Forwards to generalSettings. Before the first LoadSettings call that property is
            // still null, so reading this shortcut (or isGame, isEkapeli, isQuateVia,
            // defaultSoundFolder) then throws a NullReferenceException.
            get { return generalSettings.PlayerStatsProvider; }
            // Writes into whichever GeneralSettings object is current. When the switch below
            // assigns a provider, it lands on the object created just before the switch and is
            // replaced together with it on the next LoadSettings call.
            internal set { generalSettings.PlayerStatsProvider = value; }
        }
        /// <summary>
        /// The player data processor.
        /// </summary>
        public static PlayerDataProcessor PlayerDataProcessor
        {
            // Reads the processor held by the current generalSettings. Every AddListener call in
            // LoadSettings goes through this getter, so listeners attach to the processor of the
            // freshly created GeneralSettings.
            get { return generalSettings.PlayerDataProcessor; }
            // Internal setter, so code in the same assembly can swap the processor on the current
            // generalSettings without going through LoadSettings.
            internal set { generalSettings.PlayerDataProcessor = value; }
        }

        /// <summary>
        /// Called with no argument, it loads the Ekapeli_Words configuration. Each call rebuilds
        /// all settings from defaults and then applies only the branch for gameID, so fields that a
        /// branch does not touch keep the values their constructors give them.
        /// </summary>
        public static void LoadSettings(GameID gameID = GameID.Ekapeli_Words)
        {
            // Must run first, because the language switch and DataStorage below both read
            // LaunchConfig.Instance. This is also why DataStorage is already prepared even when
            // the switch falls through to the default case.
            LaunchConfig.Instance = new LaunchConfig(gameID);
            //Load game-correct language
            Language.SwitchLanguage(LaunchConfig.Instance.Locale);

            //Prepares saving system
            DataStorage.CreateInstance(LaunchConfig.Instance);

            //Create new Settings, also makes sure they are reset if one game ends
            levelSelection = new LevelSelectionSettings();
            // Each of these assignments drops the previous game's object. For example, a blacklist
            // or dimension trigger added during an earlier call does not survive into the next
            // one.
            dimensionSettings = new DimensionSettings();
            // researchSettings and newPlayerReward get default values here instead of new
            // instances. Only the GL_Kirjain_Aanne/GL_Koeversio, the GL_Anna group and GraphoLearn
            // branches assign researchSettings, and only GraphoLearn assigns newPlayerReward.
            researchSettings = default(ResearchSettings);
            newPlayerReward = default(NewPlayerReward);
            playerCreation = new PlayerCreationSettings();
            cardSettings = new CardSettings();
            shopSettings = new ShopSettings();
            rewardSettings = new RewardSettings();
            onlineSettings = new OnlineSettings();
            textSettings = new TextSettings();
            logging = new LoggingSettings();
            uiSettings = new UISettings();
            soundSettings = new SoundSettings();
            adventureMapSettings = new AdventureMapSettings();
            // generalSettings is created last but before the switch. The branches depend on it
            // through the PlayerStatsProvider and PlayerDataProcessor shortcuts and the
            // letterScreenLetters array.
            generalSettings = new GeneralSettings();

            // Each case mutates the freshly constructed objects above or swaps in a new
            // LevelSelectionSettings. A GameID without a case reaches the default branch and keeps
            // the constructor defaults.
            switch (gameID)
            {
                // These five IDs share one block. It runs in three stages: shared Ekapeli values,
                // then a three-way split on gameID (Stories, Words, everything else), then more
                // shared values. Last come late overrides for v2 and Auk, which run after the
                // shared values and therefore win over them.
                case GameID.Ekapeli_Emma:
                case GameID.Ekapeli_Auk:
                case GameID.Ekapeli_v2:
                case GameID.Ekapeli_Stories:
                case GameID.Ekapeli_Words:
                    //Files and misc settings
                    generalSettings.isEkapeli = true;
                    uiSettings.ShowFeedbackScreen = true;
                    textSettings.showPlayerLetterCaseSetting = true;
                    textSettings.showSyllableSetting = true;

                    // Only Stories removes these two card IDs. The GraphoLearn case further down
                    // blacklists the same two IDs among its five.
                    if (gameID == GameID.Ekapeli_Stories)
                    {
                        //Cards blacklisted in Story Mode
                        cardSettings.BlacklistCardIDs(-448323733);
                        cardSettings.BlacklistCardIDs(-818617209);
                    }

                    //Online
                    onlineSettings.updateInfoURL = "http://updates.example/updateInfoEkapeli.xml";

                    //Shop: All items cost 90% less in Ekapeli
                    shopSettings.shopPriceMultiplier = 0.1f;

                    //Adventure map
                    adventureMapSettings.CollectibleGemsMultiplier = 1f;

                    //Shop
                    shopSettings.progressType = ShopSettings.ProgressType.Dynamic;

                    //Shop
                    shopSettings.showLockedItems = false;
                    //Online
                    onlineSettings.AllowLocalMode = true;
                    // Local mode is allowed and in-game registration is enabled, but local mode is
                    // not forced, so online play stays possible for all five Ekapeli IDs.
                    onlineSettings.allowIngameRegistration = true;
                    onlineSettings.forceLocalModeOnly = false;
                    
                    //For open letters screen
                    generalSettings.letterScreenLetters = new string[] {
                        "A","B","D","E","F","G","H","I","J","K","L","M","N","O","P","R","S","T","U","V","Y","Ä","Ö"
                    };

                    // This chain picks the letter case, the level chooser and the sound folder per
                    // game. Stories and Words share the "sound" folder, and Auk, Emma and v2 use a
                    // subfolder.
                    if (gameID == GameID.Ekapeli_Stories)
                    {
                        //Print method
                        textSettings.letterCase = ItemCase.Uppercase;

                        //All levels hardcoded
                        levelSelection = new LevelSelectionSettings(LevelSelectorType.MAP, null, null, -1, false,
                            new EkapeliMaahanmuuttajaLevelChooser("Practice", "StoryRewards"));

                        //All other levels are available from level selection on adventure map
                        levelSelection.showAdventureMapAd = true;

                        //Items
                        generalSettings.defaultSoundFolder = "sound";
                    }
                    else if (gameID == GameID.Ekapeli_Words)
                    {
                        //Print method
                        textSettings.letterCase = ItemCase.Lowercase;

                        //All levels hardcoded
                        levelSelection = new LevelSelectionSettings(LevelSelectorType.ADVENTURE_MAP, null, null, -1, false, new SpelEttLevelChooser("letters", "words"));

                        // Words disables quests here. v2 and Auk disable them later in the shared
                        // tail, so Emma and Stories are the only IDs in this group that keep the
                        // AdventureMapSettings default.
                        adventureMapSettings.EnableQuests = false;

                        //Items
                        generalSettings.defaultSoundFolder = "sound";

                        // Replaces the 23-letter array set above with a 25-letter one that adds
                        // "X" and "Å". This must happen before the stats provider and listeners
                        // further down read generalSettings.letterScreenLetters, so Words gets the
                        // 25-letter list and the other four IDs get the 23-letter one.
                        generalSettings.letterScreenLetters = new string[] {
                            "A","B","D","E","F","G","H","I","J","K","L","M","N","O","P","R","S","T","U","V","X","Y","Å","Ä","Ö"
                        };

                        // Undoes the shared showSyllableSetting = true from the start of this
                        // case, for Words only.
                        textSettings.showSyllableSetting = false;
                        uiSettings.creditsButtonEnabled = false;
                    }
                    else //for Auk, Emma, v2
                    {
                        //Print method
                        textSettings.letterCase = ItemCase.Lowercase;

                        // For Auk, Emma and v2 a MAP selector is built with "Practice" and
                        // "Assessment" stream names and a chooser given four stream names. For v2
                        // and Auk this object is replaced again after the shared block, together
                        // with the showAdventureMapAd flag set on it next.
                        levelSelection = new LevelSelectionSettings(LevelSelectorType.MAP, "Practice", "Assessment", -1, false, new EkapeliAlkuLevelChooser("Practice", "Words", "Fluency", "DurationPractice"));

                        //All other levels are available from level selection on adventure map
                        levelSelection.showAdventureMapAd = true;

                        //Items
                        generalSettings.defaultSoundFolder = "sound/kirjainaanet";

                        // Only Auk, Emma and v2 get this list of five reading-level options.
                        // Stories and Words leave ReadingLevelSettingsAvailable at the
                        // GeneralSettings default.
                        generalSettings.ReadingLevelSettingsAvailable = new ReadingLevelSetting[] {
                            ReadingLevelSetting.Automatic, ReadingLevelSetting.Letters, ReadingLevelSetting.Words, ReadingLevelSetting.AuditoryDuration, ReadingLevelSetting.Fluency
                        };
                    }

                    // From here on the values apply to all five Ekapeli IDs again, until the v2
                    // and Auk overrides at the end of the case.
                    uiSettings.ScoreMeterType = ScoreMeterType.RADIAL;

                    //Rewards
                    rewardSettings.defaultReward = RewardType.ConstantCoins;
                    // With ConstantCoins as the default reward, each level pays this fixed amount.
                    // The Auk override later switches defaultReward to CollectCoins, but this
                    // amount stays at 5.
                    rewardSettings.constantCoinsRewardAmount = 5;
                    //Online
                    logging.sendLogs = true;
                    logging.miniLogs = true;
                    logging.fullLogs = true;

                    //Sounds
                    generalSettings.defaultWaitAfterWrong = 2f;

                    //Details about the level are not shown
                    rewardSettings.levelSummary = LevelSummaryType.Stars;
                    // Together with the Stars summary, this hides the level summary details for
                    // every Ekapeli ID. v2 additionally hides the percentage further down.
                    rewardSettings.hideLevelSummaryDetails = true;

                    //Activate player creation
                    playerCreation.PinSettingType = PINType.HousePassCode;

                    //Player statistics handling
                    uiSettings.showPlayerInfoMenu = true;
                    // The provider is built from letterScreenLetters as it stands now, after the
                    // Words branch may have replaced the array. Moving this above that branch
                    // would give Words the 23-letter list. The same provider is then registered as
                    // a data listener on the next line.
                    PlayerStatsProvider = new EkapeliAlkuPlayerStatsProvider(generalSettings.letterScreenLetters);
                    // Listeners are added in this order, so the stats provider is the first one on
                    // the processor's list, ahead of the knowledge tracker and the alert
                    // processors.
                    PlayerDataProcessor.AddListener(PlayerStatsProvider);
                    PlayerDataProcessor.AddListener(new CurrentPlayerKnowledge(generalSettings.letterScreenLetters));
                    PlayerDataProcessor.AddListener(new LetterMistakeAlertProcessor(generalSettings.letterScreenLetters));
                    PlayerDataProcessor.AddListener(new ReverseReadingAlertProcessor());
                    // The two graph listeners are the only ones here passed a second argument of
                    // false; all other listeners in this file use the one-argument AddListener.
                    PlayerDataProcessor.AddListener(new LetterLearnedGraph(generalSettings.letterScreenLetters), false);
                    PlayerDataProcessor.AddListener(new ReadingLevelGraph(), false);
                    // Only Stories and Emma register the auditory duration alert processor, so
                    // Words, v2 and Auk run without it.
                    if (gameID == GameID.Ekapeli_Stories || gameID == GameID.Ekapeli_Emma)
                        PlayerDataProcessor.AddListener(new AuditoryDurationAlertProcessor());

                    //Rewarding of Collectible Objects
                    generalSettings.limitExtraActivitySecondsPerLevel = 120;

                    // This runs after the shared block, so for v2 these reward and summary values
                    // replace the shared ones. The new ADVENTURE_MAP selector replaces the MAP one
                    // from the else branch, while keeping the same stream names and chooser
                    // arguments.
                    if (gameID == GameID.Ekapeli_v2)
                    {
                        levelSelection = new LevelSelectionSettings(LevelSelectorType.ADVENTURE_MAP, "Practice", "Assessment", -1, false, new EkapeliAlkuLevelChooser("Practice", "Words", "Fluency", "DurationPractice"));
                        rewardSettings.defaultReward = RewardType.ConstantCoins;
                        rewardSettings.constantCoinsRewardAmount = 5;
                        rewardSettings.levelSummary = LevelSummaryType.Stars;
                        rewardSettings.hideLevelSummaryDetails = true;
                        // hideLevelSummaryPercent is set only for v2; the other Ekapeli IDs keep
                        // its default.
                        rewardSettings.hideLevelSummaryPercent = true;
                    }

                    // Auk also gets an ADVENTURE_MAP selector. It changes the reward to
                    // CollectCoins and the summary to CorrectAndWrong, overriding the Stars
                    // summary set for the whole group.
                    if (gameID == GameID.Ekapeli_Auk)
                    {
                        levelSelection = new LevelSelectionSettings(LevelSelectorType.ADVENTURE_MAP, "Practice", "Assessment", -1, false, new EkapeliAlkuLevelChooser("Practice", "Words", "Fluency", "DurationPractice"));
                        rewardSettings.defaultReward = RewardType.CollectCoins;
                        rewardSettings.levelSummary = LevelSummaryType.CorrectAndWrong;
                    }

                    // Both v2 and Auk send players to the PlayerCreation scene and ask for a
                    // player code without validating it. They also turn off quests.
                    if (gameID == GameID.Ekapeli_v2 || gameID == GameID.Ekapeli_Auk)
                    {
                        adventureMapSettings.EnableQuests = false;
                        playerCreation.playerCreationScene = SceneName.PlayerCreation;
                        playerCreation.askPlayerCode = true;
                        playerCreation.validatePlayerCode = false;
                    }
                    // Every Ekapeli ID leaves the switch here, so none of the GL or demo settings
                    // below apply to them.
                    break;
                // Shared configuration for these two IDs, which run in forced local mode with log
                // sending off while still recording mini and full logs.
                case GameID.GL_Kirjain_Aanne:
                case GameID.GL_Koeversio:
                    textSettings.letterCase = ItemCase.SmallCapitals;
                    uiSettings.ShowFeedbackScreen = false;
                    onlineSettings.allowIngameRegistration = false;
                    onlineSettings.AllowLocalMode = true;
                    onlineSettings.forceLocalModeOnly = true;

                    //Logs
                    logging.sendLogs = false;
                    logging.miniLogs = true;
                    logging.fullLogs = true;

                    //Cards not available for QuateVia
                    levelSelection = new LevelSelectionSettings(
                        LevelSelectorType.STARS, null, null, -1);
                    // Clearing a flag with &= ~flag removes just that bit and keeps every other
                    // category already enabled. For example, a mask holding A|WordCardOptions|B
                    // becomes A|B. Repeating it on the next line removes WordCardOptionsIdealLearn
                    // the same way.
                    cardSettings.availableCardCategories &= ~CardCategory.WordCardOptions;
                    cardSettings.availableCardCategories &= ~CardCategory.WordCardOptionsIdealLearn;

                    // Shop progress follows PassedLevelsPercentage, and locked items are shown.
                    // Both are the opposite of the Ekapeli setup.
                    shopSettings.progressType = ShopSettings.ProgressType.PassedLevelsPercentage;
                    shopSettings.showLockedItems = true;

                    //Items cost a lot more on QuateVia, in proportion to how much the player is working for them
                    shopSettings.shopPriceMultiplier = 1.5f;

                    // Score meter progress counts correct and incorrect answers. Several GL and
                    // demo cases below use the same value.
                    uiSettings.ScoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;

                    rewardSettings.defaultReward = RewardType.Coins;
                    rewardSettings.rewardCoinMultiplier = 1f;
                    playerCreation.playerCreationScene = SceneName.PlayerCreation;
                    playerCreation.askPlayerCode = true;

                    //Activate player creation
                    playerCreation.PinSettingType = PINType.None;

                    // The replacement is a rich-text tag inserted where item text uses the first
                    // brace. GraphoLearn and the GL_General_Groups_and_Mobile group use colour
                    // tags here instead.
                    uiSettings.itemTextBraceReplacement1 = "<alpha=#88>";

                    //Limit total session length to 10 mins
                    generalSettings.SessionLevelTimeSeconds = 600;
                    uiSettings.instructorType = InstructorType.Starling;

                    uiSettings.minButtonSizeCM = 0.9f;

                    // The research settings are built in a local first, so the
                    // automaticProfileExport flag can be set on it before it is stored into
                    // researchSettings further down.
                    ResearchSettings glResearchSettings = new ResearchSettings()
                    {
                        limitExtraActivitySeconds = 180
                    };

                    uiSettings.allowCreditsWithoutPlayer = false;

                    // Only this case enables automaticProfileExport. The GL_Anna group and
                    // GraphoLearn create ResearchSettings with the same 180-second limit but leave
                    // export at its default.
                    glResearchSettings.automaticProfileExport = true;
                    rewardSettings.showFireworksReward = true;
                    rewardSettings.levelSummary = Reward.LevelSummaryType.Stars;

                    // The value -1 is also used by GL_General_Groups_and_Mobile, while GL_Trial
                    // sets a positive 360. Every other ID keeps the GeneralSettings default.
                    generalSettings.expirationDays = -1;
                    researchSettings = glResearchSettings;
                    // Only this case changes the default volumes: music at 0.1 and effects at 0.2
                    // on what is presumably a 0 to 1 scale.
                    soundSettings.DefaultMusicVolume = 0.1f;
                    soundSettings.DefaultEffectsVolume = 0.2f;

                    // This case passes (true, true). The GL_Anna group and
                    // GL_General_Groups_and_Mobile pass (true, false), and GraphoLearn passes
                    // (false, false). The next line sets the sorting flag through an as-cast on
                    // the value read back from generalSettings.
                    PlayerStatsProvider = new GraphoLearnPlayerStatsProvider(true, true);
                    (PlayerStatsProvider as GraphoLearnPlayerStatsProvider).showCorrectPercentageSorting = true;
                    // The stats provider plus three alert processors make up the same
                    // four-listener set that the GL_Anna group and GraphoLearn register.
                    PlayerDataProcessor.AddListener(PlayerStatsProvider);
                    PlayerDataProcessor.AddListener(new OverallPercentageAlertProcessor());
                    PlayerDataProcessor.AddListener(new LastPlayedAlertProcessor());
                    PlayerDataProcessor.AddListener(new LevelTimeAlertProcessor());

                    // Ends the GL_Kirjain_Aanne/GL_Koeversio branch; its shop multiplier of 1.5
                    // and reward multiplier of 1 are unique among the GL cases.
                    break;
                // Four GL IDs share this block. Inside it, GL_Anna and GL_gltest are picked out in
                // several places by direct comparisons with gameID.
                case GameID.GL_Anna:
                case GameID.GL_Pikkussa:
                case GameID.GL_General:
                case GameID.GL_gltest:
                    textSettings.letterCase = ItemCase.Lowercase;

                    // After this, the online setup depends on the ID. Only GL_Anna disallows local
                    // mode, and only GL_gltest forces local mode and turns registration off;
                    // GL_Pikkussa and GL_General allow both local mode and registration.
                    uiSettings.ShowFeedbackScreen = true;
                    //Online settings
                    if (gameID != GameID.GL_Anna)
                        onlineSettings.AllowLocalMode = true;
                    else
                        onlineSettings.AllowLocalMode = false;
                    // GL_gltest becomes an offline-only build, while the other three IDs allow
                    // in-game registration.
                    if (gameID == GameID.GL_gltest)
                    {
                        onlineSettings.allowIngameRegistration = false;

                        onlineSettings.forceLocalModeOnly = true;
                    }
                    else
                    {
                        onlineSettings.allowIngameRegistration = true;

                        onlineSettings.forceLocalModeOnly = false;
                    }

                    //Logs
                    logging.miniLogs = true;
                    logging.fullLogs = true;
                    // Logs are sent after each level as well as generally. Only this group,
                    // GraphoLearn, Demo and GL_General_Groups_and_Mobile set
                    // sendLogsAfterEachLevel.
                    logging.sendLogsAfterEachLevel = true;
                    logging.sendLogs = true;

                    // GL_gltest is the only ID in this group without the player info menu.
                    if (gameID != GameID.GL_gltest)
                        uiSettings.showPlayerInfoMenu = true;

                    //Game Structure
                    levelSelection = new LevelSelectionSettings(LevelSelectorType.STARS);
                    // A STARS selector using its shorter constructor, with
                    // streamAdvanceRequirement raised to 2. No other case sets this field.
                    levelSelection.streamAdvanceRequirement = 2;

                    //Cards not available for QuateVia
                    cardSettings.availableCardCategories &= ~CardCategory.WordCardOptions;
                    cardSettings.availableCardCategories &= ~CardCategory.WordCardOptionsIdealLearn;

                    shopSettings.progressType = ShopSettings.ProgressType.PassedLevelsPercentage;
                    shopSettings.showLockedItems = true;
                    uiSettings.ScoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;

                    rewardSettings.defaultReward = RewardType.Coins;
                    // Coin rewards are doubled here (multiplier 2), matching GraphoLearn, while
                    // GL_Kirjain_Aanne/GL_Koeversio use 1. The shop multiplier on the next line is
                    // 1, so shop prices are not scaled.
                    rewardSettings.rewardCoinMultiplier = 2f;

                    shopSettings.shopPriceMultiplier = 1f;

                    //Limit total session length to 10 mins
                    generalSettings.SessionLevelTimeSeconds = 600;
                    playerCreation.playerCreationScene = SceneName.PlayerCreation;
                    playerCreation.askPlayerCode = true;

                    //Activate player creation
                    playerCreation.PinSettingType = PINType.Default;

                    // The same 0.9 cm minimum button size as the other GL research builds.
                    uiSettings.minButtonSizeCM = 0.9f;

                    // GL_Anna reads sounds from "sound", and the other three IDs use the
                    // "sound/ItemSounds" subfolder.
                    if (gameID == GameID.GL_Anna)
                        generalSettings.defaultSoundFolder = "sound";
                    else
                        generalSettings.defaultSoundFolder = "sound/ItemSounds";
                    uiSettings.instructorType = InstructorType.Starling;

                    rewardSettings.showFireworksReward = true;
                    rewardSettings.levelSummary = Reward.LevelSummaryType.Stars;

                    // Only the 180-second extra-activity limit is set; automaticProfileExport
                    // keeps its default here.
                    researchSettings = new ResearchSettings()
                    {
                        limitExtraActivitySeconds = 180
                    };

                    // The provider is built with (true, false) and gets the same four-listener set
                    // as GL_Kirjain_Aanne.
                    PlayerStatsProvider = new GraphoLearnPlayerStatsProvider(true, false);
                    (PlayerStatsProvider as GraphoLearnPlayerStatsProvider).showCorrectPercentageSorting = true;
                    PlayerDataProcessor.AddListener(PlayerStatsProvider);
                    PlayerDataProcessor.AddListener(new OverallPercentageAlertProcessor());
                    PlayerDataProcessor.AddListener(new LastPlayedAlertProcessor());
                    PlayerDataProcessor.AddListener(new LevelTimeAlertProcessor());
                    break;
                // GraphoLearn is the only case that sets up adaptive dimensions, and it ends with
                // dimensionSettings.Activate().
                case GameID.GraphoLearn:
                    //Cards blacklisted in GraphoLearn
                    cardSettings.BlacklistCardIDs(-448323733);
                    // Five card IDs are blacklisted here. Two of them match the Ekapeli_Stories
                    // blacklist.
                    cardSettings.BlacklistCardIDs(1993067076);
                    cardSettings.BlacklistCardIDs(-1482748469);
                    cardSettings.BlacklistCardIDs(371354957);
                    cardSettings.BlacklistCardIDs(-818617209);

                    //Cards not available for players in GraphoLearn
                    cardSettings.availableCardCategories &= ~CardCategory.WordCardOptions;
                    //Shop
                    shopSettings.shopPriceMultiplier = 1f;
                    // Shop progress uses PassedLevelCountPercentage with a target of 100 passed
                    // levels and a dynamic limit of 1. No other case sets dynamicLimit or
                    // passedLevelsTarget.
                    shopSettings.progressType = ShopSettings.ProgressType.PassedLevelCountPercentage;
                    shopSettings.dynamicLimit = 1f;
                    shopSettings.passedLevelsTarget = 100;

                    //Shop
                    shopSettings.showLockedItems = false;
                    //Online
                    onlineSettings.allowIngameRegistration = false;
                    onlineSettings.AllowLocalMode = true;
                    onlineSettings.forceLocalModeOnly = true;
                    // The only case that creates a NewPlayerReward. Every other ID leaves the
                    // default value from the reset.
                    newPlayerReward = new NewPlayerReward(50, "GoldTreasurePrefab");
                    uiSettings.showPlayerInfoMenu = true;

                    // A colour rich-text tag replaces the first brace in item text.
                    // GL_General_Groups_and_Mobile uses a different colour, and GL_Kirjain_Aanne
                    // uses an alpha tag.
                    uiSettings.itemTextBraceReplacement1 = "<color=#850000>";
                    textSettings.letterCase = ItemCase.Lowercase;
                    // The chooser is configured with its pre-assessment stream name before it is
                    // handed to the selector, so the selector receives it already set.
                    var dimensionChooser = new GeneralDimensionLevelChooser();
                    dimensionChooser.preAssessmentStreamName = "Pre-Assessment";
                    // A MAP selector with "Practice" as the first stream name and null for the
                    // second.
                    levelSelection = new LevelSelectionSettings(LevelSelectorType.MAP, "Practice", null, -1, false, dimensionChooser);
                    generalSettings.defaultSoundFolder = "sound";
                    uiSettings.ScoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;
                    rewardSettings.defaultReward = RewardType.Coins;
                    rewardSettings.rewardCoinMultiplier = 2f;
                    logging.miniLogs = true;
                    logging.fullLogs = true;
                    logging.sendLogsAfterEachLevel = true;
                    logging.sendLogs = true;

                    // The wait after a wrong answer is 2 seconds, the same value all Ekapeli IDs
                    // use.
                    generalSettings.defaultWaitAfterWrong = 2f;
                    generalSettings.SessionLevelTimeSeconds = 600;

                    researchSettings = new ResearchSettings()
                    {
                        limitExtraActivitySeconds = 180
                    };
                    uiSettings.instructorType = InstructorType.Starling;

                    uiSettings.minButtonSizeCM = 0.9f;
                    rewardSettings.levelSummary = Reward.LevelSummaryType.Stars;
                    rewardSettings.hideLevelSummaryDetails = true;
                    playerCreation.playerCreationScene = SceneName.PlayerCreation;
                    // GraphoLearn is the one GL case that sends players to creation without asking
                    // for a player code.
                    playerCreation.askPlayerCode = false;

                    //Activate player creation
                    playerCreation.PinSettingType = PINType.Default;

                    //Player statistics handling
                    PlayerStatsProvider = new GraphoLearnPlayerStatsProvider(false, false);
                    (PlayerStatsProvider as GraphoLearnPlayerStatsProvider).showCorrectPercentageSorting = true;
                    // The same four-listener pattern as the other GraphoLearn-style branches, with
                    // a provider built from (false, false).
                    PlayerDataProcessor.AddListener(PlayerStatsProvider);
                    PlayerDataProcessor.AddListener(new OverallPercentageAlertProcessor());
                    PlayerDataProcessor.AddListener(new LastPlayedAlertProcessor());
                    PlayerDataProcessor.AddListener(new LevelTimeAlertProcessor());

                    //Dimensions
                    //Start at general letters dimension automatically
                    dimensionSettings.generalDimensionContentRequirement = RequirementType.knowsCharacters;
                    // Learned letters are shown in the general dimension.
                    dimensionSettings.generalDimensionShowLearnedLetters = true;
                    // The timeout limit is 0.6, the same threshold the syllable and word triggers
                    // use below.
                    dimensionSettings.generalDimensionLettersOnlyLimit = 0.6f; //Limit for timing out

                    // The syllable dimension is set up as a trigger plus a limit that both name
                    // "syllable_training". The trigger watches Letters with a 0.6 threshold,
                    // passes -1 and lists one preceding level. The limit sets Syllables to 0 under
                    // that ID.
                    string[] syllableDimensionPrecedingLevels = new string[] { "SyllableTraining:Syllable training 1" };
                    // Sets the minimum chance for syllable content to 0.85. It is registered
                    // before the triggers, but nothing takes effect until Activate() runs at the
                    // end of the case.
                    dimensionSettings.SetMinContentChance(ContentType.Syllables, 0.85f);
                    string syllableDimensionID = "syllable_training";
                    // Of the triggers here, only this one passes a preceding-levels array.
                    dimensionSettings.AddDimensionTrigger(new DimensionTrigger(syllableDimensionID, ContentType.Letters, 0.6f, -1, syllableDimensionPrecedingLevels));
                    dimensionSettings.AddDimensionLimit(new DimensionLimit(ContentType.Syllables, 0, syllableDimensionID));

                    // The word dimension repeats the syllable pattern one step up. Its trigger
                    // watches Syllables at 0.6, and its limit sets Words to 0 under "words".
                    string wordDimensionID = "words";
                    dimensionSettings.AddDimensionTrigger(new DimensionTrigger(wordDimensionID, ContentType.Syllables, 0.6f));
                    dimensionSettings.AddDimensionLimit(new DimensionLimit(ContentType.Words, 0, wordDimensionID));

                    {
                        // The braces around this block keep the minimal-pair names, levels and
                        // trigger variable local to it.
                        string[] minimalPairTriggerNames = new string[] { "diphtongs", "minimalPairs" };
                        string[] minimalPairDemoLevels = new string[] { "Demo:Minimal pair demo 1" };

                        // The first minimal-pair trigger uses the first name, watches Syllables
                        // and passes -1 and 21. The word-based trigger below passes -1 and 18.
                        DimensionTrigger minimalPairTrigger = new DimensionTrigger(minimalPairTriggerNames[0], ContentType.Syllables, -1, 21);
                        // Both triggers share this listener. When either one is enabled, it asks
                        // the player's progress whether the adaptation triggers for both names
                        // pass, and only then queues the demo level. PlayerHandler.CurrentPlayer
                        // is read when the trigger fires, not when settings load, so it always
                        // acts on the player active at that moment.
                        DefaultDelegate minimalPairListener = () =>
                        {
                            if (PlayerHandler.CurrentPlayer.progress.CheckAdaptationTriggers(minimalPairTriggerNames))
                                PlayerHandler.CurrentPlayer.progress.AddRangeToList(ProgressID.levelQueue, minimalPairDemoLevels);
                        };
                        // The listener is attached before the trigger is registered.
                        minimalPairTrigger.AddTriggerEnabledListener(minimalPairListener);
                        dimensionSettings.AddDimensionTrigger(minimalPairTrigger);

                        // The variable is reused for the second trigger. The first one was already
                        // handed to AddDimensionTrigger, so the reassignment only changes which
                        // object the next two calls use.
                        minimalPairTrigger = new DimensionTrigger(minimalPairTriggerNames[1], ContentType.Words, -1, 18);
                        minimalPairTrigger.AddTriggerEnabledListener(minimalPairListener);
                        dimensionSettings.AddDimensionTrigger(minimalPairTrigger);

                        // A single limit covers both minimal-pair names: Words with 19.
                        DimensionLimit wordLimitForMinimalPairs = new DimensionLimit(ContentType.Words, 19, minimalPairTriggerNames);
                        dimensionSettings.AddDimensionLimit(wordLimitForMinimalPairs);
                    }

                    // The fluency trigger watches Words with a threshold of 1. Unlike the other
                    // triggers, its listener is attached only after it has been registered.
                    DimensionTrigger fluencyTrigger = new DimensionTrigger("FluencyContents", ContentType.Words, 1f);
                    dimensionSettings.AddDimensionTrigger(fluencyTrigger);
                    fluencyTrigger.AddTriggerEnabledListener(
                        () =>
                        {
                            // When fired, the listener first stores the fluency levels path in the
                            // player's progress, so the choice is saved with the player. It then
                            // sets GameLevels.LevelsResourcePath and calls CreateInstance. That
                            // order matters because CreateInstance is called only after the path
                            // is set, so levels are loaded from the new file.
                            Debug.LogWarning("Fluency trigger reached - contents should be changed");
                            //Load all the Fluency levels instead of regular ones
                            string levelResourcePath = "levels/fluency_levels.txt";
                            //Save the new preference on levels
                            PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.LevelsFile, levelResourcePath);
                            //Tell GameLevels to actually load the levels rightly
                            GameLevels.LevelsResourcePath = levelResourcePath;
                            //And create GameLevels
                            GameLevels.CreateInstance();
                            // After switching level files, the item knowledge limit in the
                            // player's progress is raised to 6. Letters is switched off, while
                            // Syllables and Words are switched on.
                            PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.adaptationItemKnowledgeLimit, 6f);
                            // Passing false switches the Letters dimension off. The next two calls
                            // use the one-argument form to turn Syllables and Words on.
                            PlayerHandler.CurrentPlayer.progress.SetDimensionOn(ContentType.Letters, false);
                            PlayerHandler.CurrentPlayer.progress.SetDimensionOn(ContentType.Syllables);
                            PlayerHandler.CurrentPlayer.progress.SetDimensionOn(ContentType.Words);
                        }
                    );

                    // Called after every trigger, limit and content chance has been added.
                    // GraphoLearn is the only case that calls it.
                    dimensionSettings.Activate();
                    break;
                // This demo uses a DESK selector and the Pelican instructor. It removes only
                // WordCardOptionsIdealLearn from the card categories, so WordCardOptions stays
                // available.
                case GameID.Ekapeli_Demo:
                    textSettings.letterCase = ItemCase.Lowercase;
                    uiSettings.ShowFeedbackScreen = true;
                    uiSettings.instructorType = InstructorType.Pelican;

                    onlineSettings.allowIngameRegistration = false;
                    onlineSettings.AllowLocalMode = true;
                    onlineSettings.forceLocalModeOnly = false;

                    //Game Structure
                    levelSelection = new LevelSelectionSettings(LevelSelectorType.DESK, null, null, -1);
                    // Unlike the GL cases, only the IdealLearn word option is cleared.
                    cardSettings.availableCardCategories &= ~CardCategory.WordCardOptionsIdealLearn;

                    //Activate player creation
                    playerCreation.playerCreationScene = SceneName.PlayerCreation;
                    playerCreation.askPlayerCode = true;
                    playerCreation.PinSettingType = PINType.Default;

                    uiSettings.ScoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;
                    rewardSettings.defaultReward = RewardType.Coins;

                    logging.fullLogs = true;

                    // Same sound folder as GL_sammio_kontrol, GL_Monilukutaito_V1 and the
                    // GL_Kirjain_Aanne_80_Ultimatecoin and home builds.
                    generalSettings.defaultSoundFolder = "sound/kirjain-aanne";
                    break;
                // Demo does not set letterCase, so text keeps the TextSettings default. Local mode
                // and registration are both off.
                case GameID.Demo:
                    uiSettings.ShowFeedbackScreen = true;
                    uiSettings.instructorType = InstructorType.Starling;

                    //Set to true to show Avatar Id in parenthesis in player selection list if there are same display names
                    uiSettings.showIdInPlayerSelectorIfSameNames = true;

                    onlineSettings.allowIngameRegistration = false;
                    onlineSettings.AllowLocalMode = false;
                    onlineSettings.forceLocalModeOnly = false;

                    //Logs
                    logging.miniLogs = true;
                    logging.fullLogs = true;
                    logging.sendLogsAfterEachLevel = true;
                    logging.sendLogs = true;

                    // A LIST selector with no stream names.
                    levelSelection = new LevelSelectionSettings(LevelSelectorType.LIST, null, null, -1);

                    playerCreation.playerCreationScene = SceneName.PlayerCreation;
                    playerCreation.askPlayerCode = true;
                    playerCreation.validatePlayerCode = false;

                    // The score meter is hidden entirely, which the Test case also does.
                    uiSettings.ScoreMeterType = ScoreMeterType.NONE;
                    break;
                // Test is marked as a non-game with isGame = false. It also has logging off and
                // all card categories and features enabled.
                case GameID.Test:
                    textSettings.letterCase = ItemCase.SmallCapitals;
                    uiSettings.ShowFeedbackScreen = false;

                    onlineSettings.allowIngameRegistration = false;
                    onlineSettings.AllowLocalMode = true;
                    onlineSettings.forceLocalModeOnly = false;

                    //Game Structure
                    levelSelection = new LevelSelectionSettings(LevelSelectorType.LIST, null, null, -1);

                    uiSettings.ScoreMeterType = ScoreMeterType.NONE;
                    rewardSettings.defaultReward = RewardType.Coins;

                    //Logs
                    logging.miniLogs = false;
                    logging.fullLogs = false;

                    // isGame = false is set only here and in DebugScene, so the isGame shortcut
                    // returns false for just these two IDs.
                    generalSettings.isGame = false;

                    // The flag masks are assigned outright instead of cleared bit by bit, so every
                    // card category and feature is available.
                    cardSettings.availableCardCategories = CardCategory.Every;
                    cardSettings.availableCardFeatures = CardFeature.Every;

                    break;
                // DebugScene matches Test in being a non-game with all cards and no logs. It sets
                // no selector, letter case or reward, so those keep their defaults.
                case GameID.DebugScene:
                    uiSettings.ShowFeedbackScreen = false;
                    onlineSettings.AllowLocalMode = true;
                    onlineSettings.allowIngameRegistration = false;
                    onlineSettings.forceLocalModeOnly = false;

                    //Logs
                    logging.miniLogs = false;
                    logging.fullLogs = false;

                    generalSettings.isGame = false;
                    cardSettings.availableCardCategories = CardCategory.Every;
                    cardSettings.availableCardFeatures = CardFeature.Every;
                    break;
                // A DESK build with online registration on and local mode off, no rewards and no
                // sticker book. It also hides avatars in the player selector.
                case GameID.GL_sammio_kontrol:
                    textSettings.letterCase = ItemCase.Lowercase;
                    uiSettings.ShowFeedbackScreen = true;
                    uiSettings.instructorType = InstructorType.Starling;
                    uiSettings.showAvatarInPlayerSelector = false;

                    onlineSettings.allowIngameRegistration = true;
                    onlineSettings.AllowLocalMode = false;
                    onlineSettings.forceLocalModeOnly = false;

                    //Game Structure
                    levelSelection = new LevelSelectionSettings(LevelSelectorType.DESK, null, null, -1);

                    //Activate player creation
                    playerCreation.playerCreationScene = SceneName.PlayerCreation;
                    playerCreation.askPlayerCode = true;
                    playerCreation.PinSettingType = PINType.Default;
                    // Only this case allows a test player.
                    playerCreation.allowTestPlayer = true;

                    uiSettings.ScoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;
                    uiSettings.showStickerBook = false;
                    uiSettings.showIdInPlayerSelectorIfSameNames = true;
                    // RewardType.None disables level rewards. GL_Monilukutaito_V1 sets the same
                    // value.
                    rewardSettings.defaultReward = RewardType.None;

                    logging.fullLogs = true;
                    logging.sendLogs = true;

                    playerCreation.validatePlayerCode = false;


                    generalSettings.defaultSoundFolder = "sound/kirjain-aanne";

                    break;
                // Same setup as GL_sammio_kontrol except for the Pelican instructor and a
                // MonilukutaitoLevelChooser passed to the DESK selector. It also leaves avatars
                // visible and disallows the test player.
                case GameID.GL_Monilukutaito_V1:
                    textSettings.letterCase = ItemCase.Lowercase;
                    uiSettings.ShowFeedbackScreen = true;
                    uiSettings.instructorType = InstructorType.Pelican;

                    onlineSettings.allowIngameRegistration = true;
                    onlineSettings.AllowLocalMode = false;
                    onlineSettings.forceLocalModeOnly = false;

                    //Game Structure
                    levelSelection = new LevelSelectionSettings(LevelSelectorType.DESK, null, null, -1, false, new MonilukutaitoLevelChooser());

                    //Activate player creation
                    playerCreation.playerCreationScene = SceneName.PlayerCreation;
                    playerCreation.askPlayerCode = true;
                    playerCreation.PinSettingType = PINType.Default;

                    uiSettings.ScoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;
                    uiSettings.showStickerBook = false;
                    uiSettings.showIdInPlayerSelectorIfSameNames = true;
                    rewardSettings.defaultReward = RewardType.None;

                    logging.fullLogs = true;
                    logging.sendLogs = true;

                    playerCreation.validatePlayerCode = false;


                    generalSettings.defaultSoundFolder = "sound/kirjain-aanne";

                    break;
                // A local-capable DESK build with coin rewards and only full logs enabled. Unlike
                // most GL cases, it never sets sendLogs.
                case GameID.GL_Kirjain_Aanne_80_Ultimatecoin:
                    textSettings.letterCase = ItemCase.Lowercase;
                    uiSettings.ShowFeedbackScreen = true;
                    uiSettings.instructorType = InstructorType.Pelican;
                    onlineSettings.allowIngameRegistration = false;
                    onlineSettings.AllowLocalMode = true;
                    onlineSettings.forceLocalModeOnly = false;

                    //Game Structure
                    levelSelection = new LevelSelectionSettings(LevelSelectorType.DESK, null, null, -1);

                    //Activate player creation
                    playerCreation.playerCreationScene = SceneName.PlayerCreation;
                    playerCreation.askPlayerCode = true;
                    playerCreation.PinSettingType = PINType.Default;

                    uiSettings.ScoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;
                    rewardSettings.defaultReward = RewardType.Coins;

                    logging.fullLogs = true;


                    generalSettings.defaultSoundFolder = "sound/kirjain-aanne";
                    break;
                // Both IDs use an ADVENTURE_MAP selector with a ReadAllLevelChooser and
                // HousePassCode PINs. Only Groups_and_Mobile adds pretest levels and enables
                // quests.
                case GameID.GL_General_Groups_and_Mobile:
                case GameID.GL_Kirjain_Aanne_at_home:
                    textSettings.letterCase = ItemCase.Lowercase;
                    uiSettings.ShowFeedbackScreen = true;
                    uiSettings.instructorType = InstructorType.Starling;

                    onlineSettings.allowIngameRegistration = false;
                    onlineSettings.AllowLocalMode = true;
                    onlineSettings.forceLocalModeOnly = false;

                    logging.miniLogs = true;
                    logging.fullLogs = true;
                    logging.sendLogsAfterEachLevel = true;
                    logging.sendLogs = true;

                    // The chooser is created before the conditional pretest setup, so both IDs
                    // share the same object type, but only Groups_and_Mobile configures it.
                    ReadAllLevelChooser readAllChooser = new ReadAllLevelChooser();

                    if (gameID == GameID.GL_General_Groups_and_Mobile)
                    {
                        // Three pretest levels go into the "Pretest" stream in this order, each
                        // with its own pair of numeric arguments. The condition calls after them
                        // link "Pretest" to "PretestExtra", and "PretestExtra" to its own streams.
                        readAllChooser.AddPretestLevel("Pretest", "Sanojen tunnistustehtävä", 10, 35);
                            readAllChooser.AddPretestLevel("Pretest", "Luksu 1", 15, 50);
                            readAllChooser.AddPretestLevel("Pretest", "Kirjoitustehtävä 1", 7, 15);
                            // The conditions are set right after the levels of the stream they
                            // refer to. The second call passes null for its last stream name.
                            readAllChooser.SetPretestCondition("Pretest", "PretestExtra", "Stream 10", "Stream 5"); //only applies if the condition level wasn't completed
                            readAllChooser.AddPretestLevel("PretestExtra", "Fonologinen tietoisuus 1", 7, 8);
                            readAllChooser.SetPretestCondition("PretestExtra", "Stream 0" ,"Stream 1", null); //only applies if the condition level wasn't completed
                        // Only Groups_and_Mobile sets expirationDays to -1 here; the at-home build
                        // keeps the default.
                        generalSettings.expirationDays = -1;
                    }

                    // The chooser is passed in after its pretest setup, so the selector gets it
                    // fully configured.
                    levelSelection = new LevelSelectionSettings(LevelSelectorType.ADVENTURE_MAP, null, null, -1, false, readAllChooser);
                    cardSettings.availableCardCategories &= ~CardCategory.WordCardOptions;

                    playerCreation.playerCreationScene = SceneName.PlayerCreation;
                    playerCreation.askPlayerCode = true;
                    playerCreation.PinSettingType = PINType.HousePassCode;

                    uiSettings.ScoreMeterProgressType = ScoreMeterProgressType.CORRECT_AND_INCORRECT;
                    rewardSettings.defaultReward = Reward.RewardType.Coins;


                    uiSettings.itemTextBraceReplacement1 = "<color=#5AD6FFFF>";

                    rewardSettings.levelSummary = LevelSummaryType.Stars;
                    generalSettings.defaultSoundFolder = "sound/kirjain-aanne";
                    // The at-home build disables quests, and Groups_and_Mobile enables them. The
                    // 5-level requirement on the following line is set for both IDs.
                    if (gameID == GameID.GL_Kirjain_Aanne_at_home)
                        adventureMapSettings.EnableQuests = false;
                    else
                        adventureMapSettings.EnableQuests = true;
                    // Quests need 5 played levels before they appear. Conversation text
                    // hyphenation is turned off for both IDs.
                    adventureMapSettings.RequireLevelsPlayedBeforeQuests = 5;
                    adventureMapSettings.HyphenateConversationTexts = false;

                    // Only the stats provider is registered as a listener here, without the three
                    // alert processors the other GL provider setups add.
                    PlayerStatsProvider = new GraphoLearnPlayerStatsProvider(true, false);
                    (PlayerStatsProvider as GraphoLearnPlayerStatsProvider).showCorrectPercentageSorting = true;
                    PlayerDataProcessor.AddListener(PlayerStatsProvider);
                    break;
                // GL_Trial sets only a LIST selector, CollectCoins rewards and a 360-day
                // expiration. Everything else keeps its default.
                case GameID.GL_Trial:
                    textSettings.letterCase = ItemCase.Lowercase;
                    uiSettings.ShowFeedbackScreen = false;

                    //Game Structure
                    levelSelection = new LevelSelectionSettings(LevelSelectorType.LIST, null, null, -1);

                    rewardSettings.defaultReward = RewardType.CollectCoins;
                    // 360 is the only positive expirationDays value set in this method. Two other
                    // cases set -1.
                    generalSettings.expirationDays = 360;
                    break;
                // An unknown ID only logs an error. LaunchConfig, the language and DataStorage are
                // already set up for it, and every settings object stays at its default.
                default:
                    Debug.LogError("No settings for GameID " + gameID);
                    break;
            }
        }
    }
}
