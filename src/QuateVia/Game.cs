/*
 * Keeps one process-wide game controller and its static state: the shared _instance, a pause flag
 * tied to Time.timeScale, the exit state and a persistent GameObject that survives scene loads.
 * Pausing flows from OnApplicationPause or any caller into SetPaused, which changes Time.timeScale
 * and then raises PauseEvent with the new value and cause. Setting Exited to true raises QuitEvent
 * first and then clears _instance and _persistent, after which Paused reports true, SetPaused does
 * nothing and PersistentObject returns null.
 */
using QuateVia;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuateVia
{
    [UnityEngine.DisallowMultipleComponent]
    public abstract class Game : MonoBehaviour
    {
        /// <summary>
        /// Held in the static gameState, so it is shared across scene loads; in this class only
        /// LOADING_MODULE and EXITED are read.
        /// </summary>
        protected enum GameState
        {
            NONE,
            INITIALIZED,
            RUNNING,
            LOADING_MODULE,
            EXITED
        }


        public delegate void PauseDelegate(bool pauseValue, PauseCause cause);
        public delegate void SceneStartedDelegate(string moduleName);

        /// <summary>
        /// Static, so the static members reach the one game through it; Paused treats a null value
        /// as paused, and exiting sets it to null.
        /// </summary>
        protected static Game _instance;

        private event SceneStartedDelegate _sceneStartedEvent;

        /// <summary>
        /// Subscribing goes through DelegateHelper.RegisterEvent, whose returned delegate replaces
        /// the backing field, while removing is plain delegate subtraction; the other events here
        /// follow the same pattern.
        /// </summary>
        public event SceneStartedDelegate SceneStartedEvent
        {
            add { _sceneStartedEvent = (SceneStartedDelegate)DelegateHelper.RegisterEvent(_sceneStartedEvent, value); }
            remove { _sceneStartedEvent -= value; }
        }

        /// <summary>
        /// The null check covers the no-subscriber case; unlike the quit event, an exception thrown
        /// by a handler here reaches the caller.
        /// </summary>
        protected void InvokeSceneStarted(string scene) 
        {
            if (_sceneStartedEvent != null)
                _sceneStartedEvent(scene);
        }

        private event DefaultDelegate _sceneEndedEvent;

        public event DefaultDelegate SceneEndedEvent
        {
            add { _sceneEndedEvent = (DefaultDelegate)DelegateHelper.RegisterEvent(_sceneEndedEvent, value); }
            remove { _sceneEndedEvent -= value; }
        }

        protected void InvokeSceneEnded()
        {
            if (_sceneEndedEvent != null)
                _sceneEndedEvent();
        }

        private event DefaultDelegate _quitEvent;

        public event DefaultDelegate QuitEvent
        {
            add { _quitEvent = (DefaultDelegate)DelegateHelper.RegisterEvent(_quitEvent, value); }
            remove { _quitEvent -= value; }
        }

        /// <summary>
        /// The single try block wraps the whole multicast call, so a handler that throws stops the
        /// handlers after it in the invocation list, and the exception is logged instead of
        /// reaching the exit code.
        /// </summary>
        protected void InvokeQuitEvent()
        {
            if (_quitEvent != null)
            {
                // Try/catch to protect the event invocation from exceptions in the callbacks
                try
                {
                    _quitEvent();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }            
            }
        }

        private event PauseDelegate _pauseEvent;

        public event PauseDelegate PauseEvent
        {
            add { _pauseEvent = (PauseDelegate)DelegateHelper.RegisterEvent(_pauseEvent, value); }
            remove { _pauseEvent -= value; }
        }

        /// <summary>
        /// Reads _paused and pauseCause at call time, so it must run after both are updated, as
        /// SetPaused does.
        /// </summary>
        protected void InvokePauseEvent()
        {
            if (_pauseEvent != null)
                _pauseEvent(_paused, pauseCause);
        }

        /// <summary>
        /// Written only when pausing, so after an unpause it still holds the cause of the last
        /// pause, which OnApplicationPause checks.
        /// </summary>
        public PauseCause pauseCause { get; private set; }

        public static bool Paused
        {
            get
            {
                // If the game has exited, return true
                if (Exited) return true;

                if (_instance == null)
                    return true;

                return _instance._paused;
            }
        }

        /// <summary>
        /// Set the current game paused state. The state change is ignored if the game has already exited.
        /// </summary>
        /// <param name="value">True: pause, false: unpause</param>
        /// <param name="cause">PauseCause</param>
        public static void SetPaused(bool value, PauseCause cause = PauseCause.OTHER)
        {
            // Cannot pause if game is exited
            if (Exited) return;

            if (IsDebugBuild) Debug.Log(string.Format("<color=orange>Pause</color> <color={0}>{1}</color>, cause: {2}, was <color={3}>{4}</color> ", value ? "green" : "red", value, cause, _instance._paused ? "red" : "green", _instance._paused));

            // Only a real change updates state and raises the event. Example: paused with cause
            // OTHER, then SetPaused(true, system) changes nothing and the cause stays OTHER.
            if (_instance._paused != value)
            {
                _instance._paused = value;

                if (_instance._paused)
                {
                    _instance.pauseCause = cause;
                    // A zero time scale freezes scaled time; unpausing restores the static
                    // TimeScale, not whatever Time.timeScale held before the pause.
                    Time.timeScale = 0f;
                }
                else
                {
                    // Restore the set time scale (system pauses will set it to 0)
                    Time.timeScale = TimeScale;
                }
                // Raised after _paused and pauseCause are set, so handlers see the new state.
                _instance.InvokePauseEvent();
            }
        }

        /// <summary>
        /// Unity calls this with true when the app is suspended and false when it resumes. Example:
        /// the player paused with cause OTHER and the app is suspended, so pauseStatus equals
        /// _paused and nothing changes; on resume the cause is not system, so the game stays
        /// paused.
        /// </summary>
        protected virtual void OnApplicationPause(bool pauseStatus)
        {
            if (pauseStatus == _paused)
                return;

            if (pauseStatus)
            {
                SetPaused(true, PauseCause.system);
            }
            else if (pauseCause == PauseCause.system)
            {
                // Only resume here if the pause was caused by the system
                SetPaused(false, PauseCause.system);
            }
        }
        
        public bool IsLoadingNextModule
        {
            get { return gameState == GameState.LOADING_MODULE; }
        }

        public static Game Instance
        {
            get { return Game._instance; }
        }

        public static bool IsDebugBuild { get; set; }

        public static bool IsMobile { get; set; }

        /// <summary>
        /// Read once by the static initializer and cached for the life of the process.
        /// </summary>
        private static int _processorCount = SystemInfo.processorCount;

        public static int processorCount
        {
            get { return _processorCount; }
        }

        /// <summary>
        /// The value every unpause writes back to Time.timeScale; it starts at 1 and only derived
        /// classes can change it.
        /// </summary>
        private static float _timeScale = 1.0f;

        public static float TimeScale
        {
            get { return _timeScale; }
            protected set { _timeScale = value; }
        }

        private bool _paused;
        protected SceneName _currentSceneName;

        public SceneName CurrentSceneName
        {
            get
            {
                if (_currentSceneName != SceneName.none)
                    return _currentSceneName;

                // Walks the loaded scenes in SceneManager order and caches the first whose name
                // Enum.Parse accepts; the match is case-sensitive, and a failed parse throws and
                // moves on to the next scene.
                string sceneName = null;
                for (int i = 0; i < SceneManager.sceneCount; i++)
                {
                    sceneName = SceneManager.GetSceneAt(i).name;
                    try
                    {
                        // If the scene name is in the enum, store it
                        _currentSceneName = (SceneName)Enum.Parse(typeof(SceneName), sceneName);
                        return _currentSceneName;
                    }
                    catch
                    {
                        // This one's no good
                    }
                }

                // None of the currently active scenes are good
                if (SceneManager.sceneCount == 1)
                {
                    // Nothing is cached on failure, so every later read rescans the scenes and
                    // logs the error again.
                    Debug.LogError(SceneManager.GetActiveScene().name + " does not have a SceneName value");

                }
                else
                    Debug.LogError("None of the active scenes have a SceneName value - active scene is " + SceneManager.GetActiveScene().name);

                return SceneName.none;
            }

            protected set
            {
                _currentSceneName = value;
            }
        }

        public SceneName PreviousModule { get; protected set; }

        /// <summary>
        /// The first test can trigger the scene scan above; the second compares the enum name with
        /// the active scene's name ignoring case, so a value whose name matches the active scene
        /// apart from letter case returns true even when the cached name is another value.
        /// </summary>
        public bool CurrentModuleIs(SceneName moduleType)
        {
            if (CurrentSceneName == moduleType)
                return true;

            // Forget dynamic scenes!
            if (moduleType.ToString().Equals(SceneManager.GetActiveScene().name, StringComparison.OrdinalIgnoreCase))
                return true;

            return false;
        }

        /// <summary>
        /// Backed by the static gameState, so it outlives _instance and stays true after the
        /// instance is cleared.
        /// </summary>
        public static bool Exited
        {
            get { return gameState == GameState.EXITED; }

            // The body runs only on the first transition to true, and assigning false never resets
            // the exit. QuitEvent fires before gameState changes and before _instance is cleared,
            // so handlers still see Exited as false and Instance set.
            protected set
            {
                // Similar to paused value setter, return immediately if the value doesn't change
                if (value && !Exited)
                {
                    // Only invoke event if there is an instance
                    if (_instance != null)
                        _instance.InvokeQuitEvent();

                    if (IsDebugBuild) Debug.Log("<b><color=#ff4444ff>Exiting game</color></b>");

                    // Clear commonly used variables
                    gameState = GameState.EXITED;
                    _persistent = null;
                    _instance = null;
                }
            }
        }

        protected static GameState gameState = GameState.NONE;

        public abstract void ActivateModule(SceneName moduleType);

        protected ErrorLog errorLogger;

        public ErrorLog GetErrorLogger()
        {
            return errorLogger;
        }

        /// <summary>
        /// Forwards limit to errorLogger, which this class never assigns itself.
        /// </summary>
        public string GetErrorLog(int limit)
        {
            return errorLogger.GetErrorLog(limit);
        }

        protected static GameObject _persistent;

        /// <summary>
        /// Returns the persistent object that is guaranteed to exist in all loaded scenes.
        /// </summary>
        public static GameObject PersistentObject
        {
            get
            {
                // If the game has exited, don't create a new game object
                if (Exited) return null;

                // Lazy lookup: reuse an object already named RuntimePersistent if one exists,
                // otherwise create it; either way it is marked DontDestroyOnLoad so the cached
                // reference stays valid across scene changes.
                if (_persistent == null)
                {
                    _persistent = GameObject.Find("RuntimePersistent");
                    if (_persistent == null)
                    {
                        _persistent = new GameObject("RuntimePersistent");
                    }
                    GameObject.DontDestroyOnLoad(_persistent);
                }

                return _persistent;
            }
        }

        /// <summary>
        /// <para>Attempts to return GUICamera reference.</para>
        /// <para>Camera class requires the target to be active.</para>
        /// </summary>
        /// <returns>Camera reference, or null</returns>
        public static Camera GetGUICamera()
        {
            // FindGameObjectWithTag returns only active objects, and this method returns null when
            // none is found.
            GameObject guiCamObject = GameObject.FindGameObjectWithTag("GUICamera");
            if (guiCamObject != null)
            {
                return guiCamObject.GetComponent<Camera>();
            }
            return null;
        }

        public static bool PersistentObjectExists()
        {
            // Checks the cached field without the lookup or creation that PersistentObject
            // performs; Unity's == also reports a destroyed object as null.
            return _persistent != null;
        }
    }
}
