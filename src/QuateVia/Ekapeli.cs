using System.Collections;
using QuateVia.connection;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.player;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuateVia
{
    /// <summary>
    /// The game: created at startup for a GameID, it loads the settings for it (launch configuration, language, data
    /// storage), sets up the error log, the input core, the player data saver and the game server client on the
    /// persistent object, loads the local player and the levels, processes the player's data, then activates its first
    /// module.
    /// </summary>
    public class Ekapeli : Game
    {
        public static event BoolDelegate cheatsToggledListener;

        private static bool _cheatsEnabled;

        public static bool CheatsEnabled
        {
            get { return _cheatsEnabled; }
            set
            {
                // Listeners fire only on a change, so setting the same value stays silent.
                if (_cheatsEnabled == value) return;
                _cheatsEnabled = value;
                if (cheatsToggledListener != null)
                    cheatsToggledListener(value);
            }
        }

        public GameID gameID;

        public SceneName firstModule;

        private void Awake()
        {
            // Game.Instance, Paused and SetPaused read this field. SetPaused needs it set.
            _instance = this;
            gameState = GameState.INITIALIZED;
            IsDebugBuild = Debug.isDebugBuild;
            DontDestroyOnLoad(gameObject);

            // Loaded first because everything below reads GameSettings.
            GameSettings.LoadSettings(gameID);
            errorLogger = new ErrorLog();

            // PersistentObject is created on first access, so these components share one object
            // that survives scene loads.
            PersistentObject.AddComponent<TouchHandler>();
            PersistentObject.AddComponent<PlayerDataSaver>();
            PersistentObject.AddComponent<GameServer>();
            PersistentObject.AddComponent<debug.DebugCommands>();
            MouseCursorManager.Init();

            PlayerHandler.LoadLocalPlayer();
            // The player's progress may name its own levels file. This must run after
            // LoadLocalPlayer and before CreateInstance.
            GameLevels.LevelsResourcePath = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.LevelsFile, GameLevels.DefaultLevelsResourcePath);
            GameLevels.CreateInstance();
            // Runs after the levels exist, on the player just loaded.
            GameSettings.PlayerDataProcessor.ProcessPlayerData(PlayerHandler.CurrentPlayer);
        }

        /// <summary>
        /// Starts at the level selector the settings name where it has a screen (the adventure map), else at the host's first module.
        /// </summary>
        private void Start()
        {
            ActivateModule(GameSettings.levelSelection.levelSelector == LevelSelectorType.ADVENTURE_MAP ? SceneName.AdventureMap : firstModule);
        }

        private void Update()
        {
            GInput.UpdateEscapeHandlers();
        }

        private void OnApplicationQuit()
        {
            // Setting Exited fires QuitEvent and clears the instance, so later ActivateModule
            // calls do nothing.
            Exited = true;
        }

        public override void ActivateModule(SceneName moduleType)
        {
            if (Exited) return;

            StartCoroutine(LoadModule(moduleType));
        }

        private IEnumerator LoadModule(SceneName moduleType)
        {
            GameState stateBefore = gameState;
            gameState = GameState.LOADING_MODULE;

            // On the first load there is no module yet, so there is no previous module and no
            // scene-ended event.
            if (_currentSceneName != SceneName.none)
            {
                PreviousModule = _currentSceneName;
                InvokeSceneEnded();
            }

            // The scene must be named exactly as the enum value. When Unity cannot start loading
            // it, it returns null; the state is restored and the current module is kept.
            AsyncOperation loading = SceneManager.LoadSceneAsync(moduleType.ToString());
            if (loading == null)
            {
                gameState = stateBefore;
                yield break;
            }
            yield return loading;

            // Set only after loading, so during the load CurrentSceneName still names the old
            // module.
            CurrentSceneName = moduleType;
            gameState = GameState.RUNNING;
            InvokeSceneStarted(moduleType.ToString());
        }
    }
}
