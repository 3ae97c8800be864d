/*
 * Runs the adventure map screen. On Awake it wires up inventory and Escape-key handlers, loads the
 * saved adventure state and additively loads a map scene. That map then either restores its saved
 * content or initializes itself fresh. Starting a level, travelling between maps and saving before
 * a scene change all go through ZoomAndInvoke, which disables inputs, tweens a full-screen zoom
 * fill toward a world point and runs the queued action when the tween completes. Map changes
 * unload the current map's additional scenes and scene before LoadMapScene loads the next one and
 * zooms back out from the avatar. Card use, click particles and hiding the map while the inventory
 * is open share the EnableInputs switch and the currentMap/currentSceneName pair that LoadMapScene
 * sets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using QuateVia.adventuremap.serialization;
using QuateVia.avatar;
using QuateVia.avatar.items;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.levelselector;
using QuateVia.levelselector.map;
using QuateVia.player;
using QuateVia.debug;
using QuateVia.sound;
using QuateVia.ui.menus;
using Prime31.GoKitLite;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

namespace QuateVia.adventuremap
{
    /// <summary>
    /// Awake registers this component as the static Instance and OnDestroy clears it, so
    /// HasInstance is false whenever no adventure map screen is alive.
    /// </summary>
    public class AdventureMapLevelSelector : BaseLevelSelector, ILevelSelectorInput
    {
        /// <summary>
        /// Read only by IsCardBlacklisted, which matches by exact integer equality.
        /// </summary>
        public static readonly int[] BLACKLISTED_CARD_IDS =
        {
            1993067076, //Sound card
            -1482748469, //ruby blue
            -818617209, //ruby blue
            -448323733, //Special ruby blue
            963091700,
            900802926,
        };

        [Header("Adventure Map Level Selector")]
        public MapScenes mapScenes;
        public QuestAssets questAssets;
        public QuestCompletionBanner questCompletionBanner;
        /// <summary>
        /// Assigned in LoadMapScene as soon as the async load returns, and later used to unload the
        /// scene, to find the next map in the list and to collect map renderers.
        /// </summary>
        private string currentSceneName; //The map scene that is currently loaded & active
        private AdventureMap currentMap;
        [SerializeField]
        private bool zoomCameraDistance;

        [Header("Click effect")]
        [SerializeField]
        private ParticleSystem clickEffectEmitter;
        [SerializeField]
        private ParticleSystem UnpassableClickEffectEmitter;
        /// <summary>
        /// VisualizeClick picks one of these three colours from the NavMesh path status of a click.
        /// </summary>
        [SerializeField]
        private Color walkableEffectColor = Color.green;
        [SerializeField]
        private Color partiallyWalkableEffectColor = Color.yellow;
        [SerializeField]
        private Color nonWalkableEffectColor = Color.red;

        [Header("Radial level menu")]
        public RadialLevelMenu radialLevelMenu;

        [Header("Inventory & Card Usage")]
        [SerializeField]
        private InventoryHandler inventory;
        [SerializeField]
        private InventoryActivator inventoryActivator;
        [SerializeField]
        private MapCard spinningMapCard;
        [SerializeField]
        private AudioClip cardUseAudio;
        public GameObject chooseShopDialog;

        [Header("UI stuff")]
        [SerializeField]
        private Camera guiCamera;
        [SerializeField]
        private AudioListener audioListener;
        [SerializeField]
        private GameObject loadingCamera; //Disabled at start; This camera is active when the map hasn't been loaded (prevents the skybox from burning on top of the scene)
        [SerializeField]
        private GameObject buttonsHolder;
        [SerializeField]
        private GameObject menuButton;
        [SerializeField]
        private GameObject revertAvatarScaleButton;

        [SerializeField]
        private ZoomFill zoomFill;
        /// <summary>
        /// GoKitLite id of the running zoom tween, where 0 means no zoom. IsZoomInProgress,
        /// OnEscapePressed and CancelZoom all test it, and both completion handlers and CancelZoom
        /// reset it to 0.
        /// </summary>
        private int zoomTweenID;
        [SerializeField]
        private AudioClip zoomSound;
        private PlayingSound zoomPlayingSound;

        [SerializeField]
        private GameObject loadingIcon;

        [Header("Coin counter")]
        [SerializeField]
        private CoinCounterNew coinCounter;
        public CollectibleRewards collectibleRewards;

        [Header("Debugging stuff")]
        [SerializeField]
        private GameObject debugButtons;


        //SINGLETON
        private static AdventureMapLevelSelector _instance;

        public static AdventureMapLevelSelector Instance
        {
            get { return _instance; }
        }

        public static bool HasInstance { get { return _instance != null; } }

        /// <summary>
        /// Static so other code can read it without the instance; Awake resets it to false each
        /// time the screen opens.
        /// </summary>
        public static bool AvatarWarping { get; private set; }

        /// <summary>
        /// Action run when a zoom-in completes. It is read at completion time, so clearing it in
        /// CancelZoom or overwriting it with a new zoom stops the old action from running.
        /// </summary>
        private DefaultDelegate zoomCallback;
        /// <summary>
        /// True only for zooms started by StartLevelNode and by SaveAndChangeScene with
        /// zoomTransition set. Map travel and ZoomOutFrom set it false because the map history has
        /// already been moved or nothing is pending.
        /// </summary>
        private bool allowZoomCancel;

        private bool _enableInputs = true;
        /// <summary>
        /// The getter only returns the flag. The setter also toggles the menu button's open and
        /// Escape handlers, the map camera's PhysicsRaycaster (which stops clicks on the 3D map)
        /// and the buttons canvas group, so all of these change together.
        /// </summary>
        public bool EnableInputs
        {
            get
            {
                return _enableInputs;
            }

            set
            {
                _enableInputs = value;
                menuButton.GetComponent<OpenMenu>().enabled = value;
                menuButton.GetComponent<ClickOnEsc>().enabled = value;
                if(currentMap != null && currentMap.MapCamera != null)
                {
                    PhysicsRaycaster pr = currentMap.MapCamera.GetComponent<PhysicsRaycaster>();
                    if(pr != null)
                    {
                        pr.enabled = value;
                    }
                }

                buttonsHolder.GetComponent<CanvasGroup>().interactable = value;
            }
        }

        /// <summary>
        /// Holds a layer mask, not a layer index: if "Terrain" were layer 8 this would be 1
        /// &lt;&lt; 8 = 256. It is passed to the terrain placement query in VisualizeClick.
        /// </summary>
        private int terrainLayer;

        //Used to avoid generating garbage every time a card is used
        private List<Renderer> mapRendererList; //Cached variable used to store the active map's renderers
        private List<Renderer> rendererTempList; //Cached variable used to store the current GameObject's renderers

        /// <summary>
        /// The player check runs only when a current player exists; otherwise only the game
        /// settings decide.
        /// </summary>
        public static bool IsPlayingAdventureMap()
        {
            if (GameSettings.levelSelection.levelSelector == LevelSelectorType.ADVENTURE_MAP)
            {
                return true;
            }
            if (PlayerHandler.CurrentPlayer != null && PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.adventureMapEnabledSetting, false))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Level cheats are refused while a ConversationSystem exists and is enabled.
        /// </summary>
        protected internal override bool AllowLevelsCheat()
	    {
            if (ConversationSystem.HasInstance && ConversationSystem.Instance.enabled)
            {
                return false;
            }
            return true;
        }

        public void ToggleFPS()
        {
            DebugCommands dc = Game.PersistentObject.GetComponentInChildrenRecursive<DebugCommands>();
            if (dc != null)
            {
                dc.ToggleFPSMeter();
            }
        }

	    private void Awake()
	    {
		    _instance = this;
		    // Static flags outlive the previous screen instance, so they are reset here before
		    // anything reads them.
		    AvatarWarping = false;
		    AvatarAnimationAudio.GiantMode = false;
		    terrainLayer = 1 << LayerMask.NameToLayer("Terrain");

            if (mapScenes != null && mapScenes.sceneAssets != null && mapScenes.sceneAssets.Length > 0)
		    {
			    StringBuilder sb = new StringBuilder();
			    sb.Append("<color=cyan>Available map scenes:</color> ");
			    foreach (SceneField t in mapScenes.sceneAssets)
			    {
				    sb.Append((string)t);
				    sb.Append(", ");
			    }
			    Debug.Log(sb.ToString());
		    }

		    inventory.CardChangedListeners += HandleCardChanged;
		    inventory.CardActivatedListeners += HandleCardActivated;
		    inventoryActivator.InventoryOpenedListeners += () => InventoryOpenedOrClosed(true);
		    inventoryActivator.InventoryClosedListeners += () => InventoryOpenedOrClosed(false);

		    // Zoom 0 is where a zoom-in ends and where a zoom-out starts, so the fill begins in
		    // its covering state while the first map loads.
		    zoomFill.Zoom = 0;
		    zoomFill.gameObject.SetActive(true);
		    zoomFill.Wrapper.gameObject.SetActive(true);

		    coinCounter.CanAnimate = false;

		    loadingIcon.SetActive(true);
		    // Load only starts coroutines; the map becomes usable later, when LoadMapScene
		    // finishes and re-enables inputs.
		    Load();

		    if (debugButtons != null)
		    {
			    // The debug buttons follow the cheat flag now and on every later toggle.
			    debugButtons.SetActive(Ekapeli.CheatsEnabled);
			    Ekapeli.cheatsToggledListener += OnCheatsToggled;
		    }

		    GInput.OnEscapePressedEvent += OnEscapePressed;
        }

        protected override void Start()
        {
            base.Start();
            // Any entry into the menus saves the adventure and map state.
            MenuManager.Instance.OnEnteringMenusListener += OnEnterMenus;
        }

	    /// <summary>
	    /// Only MAP cards are played here; the inventory is closed first so the card animation
	    /// plays over the map.
	    /// </summary>
	    private void HandleCardActivated(Card card)
	    {
		    switch (card.Category)
		    {
            case CardCategory.MAP:
                inventoryActivator.CloseInventory();
			    StartCoroutine(UseCard(card));
			    break;
            default:
                // invalid card category, do nothing
                break;
            }
	    }

	    /// <summary>
	    /// A null card or one that cannot be used turns selection off; otherwise only MAP and
	    /// INVENTORY cards are selectable.
	    /// </summary>
	    private void HandleCardChanged(Card card)
	    {
		    bool canSelect = false;
		    if (card != null && card.CanUse())
		    {
                canSelect = (card.Category == CardCategory.MAP || card.Category == CardCategory.INVENTORY);
		    }
		    inventory.selectedCard.EnableSelecting = canSelect;
	    }

	    /// <summary>
	    /// Plays a copy of the card on the spinning map card with inputs disabled, then destroys
	    /// the copy. Inputs come back on unless the card's behaviour is a BaseMapCardBehaviour with
	    /// keepInputsDisabled set, in which case something else has to re-enable them. LoadMapScene
	    /// passes a 1 second delay for a queued card.
	    /// </summary>
	    private IEnumerator UseCard(Card card, float delay = 0f)
	    {
		    if (Game.IsDebugBuild)
		    {
			    Debug.Log("Card \"" + card.name + "\" is to be used");
		    }

		    if (delay > 0f)
		    {
			    yield return new WaitForSeconds(delay);
		    }

		    spinningMapCard.gameObject.SetActive(true);
		    // A copy is parented under the spinning card, so the inventory's own card object is
		    // not moved.
		    spinningMapCard.Card = Instantiate(card);
		    spinningMapCard.Card.transform.SetParent(spinningMapCard.transform, false);
		    if (cardUseAudio != null)
		    {
			    SoundEngine.Instance.Play(cardUseAudio, 1f, 1f);
		    }
		    EnableInputs = false;
		    yield return StartCoroutine(spinningMapCard.PlayCard());
		    // The copy is destroyed only if the spinning card still holds it after the animation.
		    if (spinningMapCard.Card != null)
		    {
			    Destroy(spinningMapCard.Card.gameObject);
			    spinningMapCard.Card = null;
		    }
		    BaseMapCardBehaviour mapCard = card.CardBehaviour as BaseMapCardBehaviour;
		    if (mapCard != null)
		    {
			    if (!mapCard.keepInputsDisabled)
			    {
				    EnableInputs = true;
			    }
		    }
		    else
		    {
			    EnableInputs = true;
		    }

            AvatarButtonManager.UpdateButtonsAvailability();
        }

        /// <summary>
        /// Only logs and opens the shop dialog; nothing here consumes the card.
        /// </summary>
        public void UseShopCard(Card shopCard)
        {
            Debug.Log("Using shop card " + shopCard);
            chooseShopDialog.SetActive(true);
        }

        public override bool OnAvatarScale(ref Vector3 scaleMul, AvatarBodyPart bodyPart)
        {
            if (Game.IsDebugBuild)
            {
                ErrorLog.LogInfo("OnAvatarScale: " + scaleMul + ", body part: " + bodyPart);
            }

            // Giant mode needs the whole body and all three multipliers above 1. For example (2,
            // 2, 2) on WHOLE turns it on, while (2, 1, 2) or any single body part turns it off.
            AvatarAnimationAudio.GiantMode = bodyPart == AvatarBodyPart.WHOLE && scaleMul.x > 1f && scaleMul.y > 1f && scaleMul.z > 1f;

            if (revertAvatarScaleButton != null)
            {
                revertAvatarScaleButton.GetComponent<RevertAvatarScale>().SelectScalerSprite(bodyPart, scaleMul);
                revertAvatarScaleButton.SetActive(true);
            }
            return true;
        }

        public override void OnAvatarScaleFinished()
        {
            if (Game.IsDebugBuild)
            {
                ErrorLog.LogInfo("OnAvatarScaleFinished");
            }

            AvatarAnimationAudio.GiantMode = false;
            if (revertAvatarScaleButton != null)
            {
                revertAvatarScaleButton.SetActive(false);
            }
        }

        /// <summary>
        /// Linear scan over the six blacklisted ids.
        /// </summary>
        public static bool IsCardBlacklisted(int cardID)
        {
            foreach (int c in BLACKLISTED_CARD_IDS)
            {
                if (cardID == c)
                {
                    return true;
                }
            }
            return false;
        }

        private void OnCheatsToggled(bool cheatsOn)
	    {
		    if (debugButtons != null)
		    {
			    debugButtons.SetActive(cheatsOn);
		    }
	    }

        /// <summary>
        /// Returns true, marking Escape as handled, only when a cancellable zoom is running.
        /// Cancelling drops the pending callback, so the save and scene or level change it held
        /// never happen, and inputs are turned back on because the zoom had disabled them.
        /// </summary>
        private bool OnEscapePressed()
        {
            //Cancel ongoing zoom
            if (zoomTweenID != 0 && allowZoomCancel)
            {
                if (Game.IsDebugBuild)
                {
                    print("<color=orange>CANCEL MAP ZOOM</color>");
                }
                CancelZoom();
                EnableInputs = true;
                return true;
            }
            return false;
        }

        private void OnEnterMenus(GameObject lastMenu)
        {
            Save();
        }

	    private void OnDestroy()
	    {
            // The zoom is cancelled first so its completion callback cannot fire on a destroyed
            // selector. The game is unpaused and the static event handlers are removed because
            // those events outlive this object.
            CancelZoom();
            if (GoKitLite.HasInstance)
            {
                GoKitLite.instance.stopAllTweens();
            }
		    Game.SetPaused(false, PauseCause.OTHER);

		    _instance = null;
		    GInput.OnEscapePressedEvent -= OnEscapePressed;
            MenuManager.Instance.OnEnteringMenusListener -= OnEnterMenus;

            Ekapeli.cheatsToggledListener -= OnCheatsToggled;
	    }

        public override bool ExitModule()
	    {
		    // Saves before the base class leaves the module.
		    Save();
            return base.ExitModule();
	    }

	    /// <summary>
	    /// With zoomTransition set, saving and switching wait until the zoom completes, and Escape
	    /// can cancel both. Without it, both happen immediately.
	    /// </summary>
	    public void SaveAndChangeScene(SceneName scene, bool zoomTransition = false, Vector3 zoomTarget = default(Vector3))
	    {
		    print("<color=white>Changing scene to " + scene + ", saving first..</color>");

		    if (zoomTransition)
		    {
			    ZoomAndInvoke(zoomTarget, () =>
			    {
				    Save();
				    Game.Instance.ActivateModule(scene);
			    }, true);
		    }
		    else
		    {
			    Save();
			    Game.Instance.ActivateModule(scene);
		    }
	    }

	    //Takes the player to the level.
	    public void StartLevelNode(GameLevel level, MapLevelNode levelNode)
	    {
		    // A null level throws before any zoom starts. levelNode's position is read straight
		    // away, so it must not be null either.
		    if (level == null)
		    {
			    throw new ArgumentNullException("level");
		    }
		    ZoomAndInvoke(levelNode.transform.position, () =>
		    {
				// AdventureState is told about the level before Save, so the saved state already
				// records the level being started.
				AdventureState.Instance.WillStartLevel(level, levelNode);
			    Save();
			    Debug.Log("Starting level " + level.FullName);
			    GameHandler.Instance.StartLevel(level);
		    }, true);

        }

        internal override void RecreateNextPlayLevels(bool forceRecreate = false)
	    {
		    // Unless forced, an already queued level (marked by MapHasQueuedLevel) is kept.
		    // Forcing removes the marker first and then always rebuilds.
		    if (forceRecreate == false && PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.MapHasQueuedLevel, false))
		    {
			    //has already set the next level, don't change it
			    return;
		    }

		    if(forceRecreate)
		    {
			    //recreating the level because session begins, remove used queues
			    PlayerHandler.CurrentPlayer.progress.RemoveSetting(ProgressID.MapHasQueuedLevel, DataChangeImportance.Normal);
		    }

		    AdventureState.Instance.RecreateNextPlayLevels();
            
	    }

	    public void GotoNextMap(Vector3 zoomTarget)
	    {
		    // A second travel request during a zoom is ignored, so the history moves only once.
		    if (IsZoomInProgress() == true)
		    {
			    return;
		    }

		    bool movedWithMapHistory = AdventureState.Instance.TravelMapHistory(1);
		    string newMap = null;
		    if (movedWithMapHistory == true)
		    {
			    //The player has the history of visited maps, use that zoom path instead.
			    newMap = AdventureState.Instance.CurrentMap;
		    }
		    else
		    {
			    // With no forward history the next scene in list order is chosen and appended, so
			    // going back and then forward replays the same path.
			    newMap = ChooseNextMap();
			    AdventureState.Instance.AddMapToHistory(newMap);
		    }

		    ZoomAndInvoke(zoomTarget, delegate ()
		    {
			    Save();
			    ChangeMapScene(newMap);
		    }, false);
	    }

	    /// <summary>
	    /// Does nothing when there is no earlier map in the history or a zoom is running.
	    /// </summary>
	    public void GotoPreviousMap(Vector3 zoomTarget)
	    {
		    if (IsZoomInProgress() == true)
		    {
			    return;
		    }

		    bool succeeded = AdventureState.Instance.TravelMapHistory(-1);
		    if (succeeded == true)
		    {
			    ZoomAndInvoke(zoomTarget, delegate ()
			    {
				    Save();
				    ChangeMapScene(AdventureState.Instance.CurrentMap);
			    }, false);
		    }
	    }

	    public void Save()
	    {
		    // Failures are logged rather than thrown, so callers continue to their scene change.
		    // AdventureState is saved before the map content, and map content is skipped when no
		    // map is loaded.
		    try
		    {
			    AdventureState.Instance.SaveState();

			    if (currentMap != null)
			    {
				    currentMap.SaveContent();
				    Debug.Log("<color=green>Map state saved</color>");
			    }
		    }
		    catch (Exception ex)
		    {
			    Debug.LogError("Failed to save state: " + ex);
		    }
	    }

	    public void Load()
	    {
		    // A map that is already loaded is reloaded by unloading and loading the same scene,
		    // without re-reading the saved state.
		    if (!string.IsNullOrEmpty(currentSceneName))
		    {
			    //Map has been loaded before, don't load it again
			    StartCoroutine(MapSceneChangeRoutine(currentSceneName));
			    return;
		    }

		    AdventureState.LoadState();
		    string mapName = AdventureState.Instance.CurrentMap;
		    // An empty saved map name or one not in mapScenes resets the state and starts from a
		    // random scene, which is recorded in the history.
		    if (string.IsNullOrEmpty(mapName) == true || mapScenes.HasScene(mapName) == false)
		    {
			    //Player doesn't have the current map history or map history has an invalid scene.
			    //Choose a random scene to start
			    AdventureState.Instance.Init();
			    mapName = GetRandomMapName();
			    AdventureState.Instance.AddMapToHistory(mapName);
		    }
		    StartCoroutine(LoadMapScene(mapName));
		}

        public void ResetMap()
        {
            // Deleting the state first means the reactivated module's Load takes the fresh-start
            // path.
            AdventureState.Instance.DeleteState();
            Game.Instance.ActivateModule(SceneName.AdventureMap);
        }

        /// <summary>
        /// Returns the scene after the current one, wrapping around. With 3 scenes and the current
        /// one at index 2 the result is (2 + 1) % 3 = 0; if the current scene is not found the
        /// index stays -1, giving scene 0. The name match is case-insensitive.
        /// </summary>
        private string ChooseNextMap()
	    {
		    List<string> mapList = new List<string>();
		    int currentIndex = -1;

		    for (int mapCounter = 0; mapCounter < mapScenes.sceneAssets.Length; mapCounter++)
		    {
			    string mapScene = mapScenes.sceneAssets[mapCounter];
			    mapList.Add(mapScene);
			    if (currentIndex < 0 && mapScene.EqualsIgnoreCase(currentSceneName))
			    {
				    currentIndex = mapCounter;
			    }
		    }
		    return mapList[(currentIndex + 1) % mapList.Count];
	    }

	    /// <summary>
	    /// Keeps the audio listener on and inputs off while the scene loads, then activates the map
	    /// scene and restores or initializes its content. It then loads the map's additional
	    /// scenes, applies the result of the last finished level, switches from the loading camera
	    /// to the map camera and zooms out from the avatar. If the scene fails to load, a random
	    /// other map is recorded in the history and loaded in a new coroutine.
	    /// </summary>
	    private IEnumerator LoadMapScene(string mapSceneName)
	    {
		    if (SceneManager.GetSceneByName(mapSceneName).IsValidAndLoaded())
		    {
			    Debug.LogError("Map scene " + mapSceneName + " is already loaded!");
			    yield break;
		    }

            audioListener.gameObject.SetActive(true);
            EnableInputs = false;

		    // Additive loading keeps this selector's own scene loaded alongside the map.
		    yield return SceneManager.LoadSceneAsync(mapSceneName, LoadSceneMode.Additive);

		    currentSceneName = mapSceneName;
		    var mapScene = SceneManager.GetSceneByName(mapSceneName);
		    if (!mapScene.IsValidAndLoaded())
		    {
			    //New map scene couldn't be loaded. Try again with another map.
			    Debug.LogError("Map scene " + mapSceneName + " couldn't be loaded!");
			    string newMapScene = GetRandomMapName();
			    AdventureState.Instance.AddMapToHistory(newMapScene);
			    StartCoroutine(LoadMapScene(newMapScene));
			    yield break;
		    }

		    audioListener.gameObject.SetActive(false);
		    // The loading camera stays on until the map camera is enabled further down, so nothing
		    // half-built is rendered.
		    Camera.main.enabled = false;
		    loadingCamera.SetActive(true);

		    SceneManager.SetActiveScene(mapScene);
            EnableInputs = false;

		    if (!inventoryActivator.FindModuleAvatar())
		    {
			    Debug.LogError("Didn't find avatar from the AdventureMap " + mapSceneName);
		    }

		    AdventureMap map = AdventureMap.Instance;
		    currentMap = map;
		    // SaveName is set before LoadContent so the content is read from the save that belongs
		    // to this map instance.
		    currentMap.SaveName = AdventureState.Instance.CurrentMapInstance;

		    bool mapWasLoaded = false;
		    try
		    {
			    mapWasLoaded = currentMap.LoadContent();
			    if (mapWasLoaded)
			    {
				    Debug.Log("<color=orange>Map state loaded</color>");
			    }
		    }
		    catch (Exception ex)
		    {
			    Debug.LogError("Failed to load map state: " + ex);
		    }

		    // Fresh initialization runs both when there is no saved content and when loading
		    // threw.
		    if (!mapWasLoaded)
		    {
			    map.InitializeMap();
		    }

		    yield return StartCoroutine(map.LoadAdditionalScenes());

		    //Handle ending of one level session
		    LastFinishedLevelInfo lastFinishedLevel = GameHandler.Instance.UseLastFinishedLevelInfo();
            Transform levelNodeTransform;
		    // When a finished level is handled, coins are animated from that level's node and the
		    // result is saved straight away.
		    if (AdventureState.Instance.HandleLevelPlayed(lastFinishedLevel, map, out levelNodeTransform))
		    {
			    UpdateCoinCounter(levelNodeTransform);
			    Save();
                
            }
		    TimedAvatarScaler avatarScaler = FindObjectOfType<TimedAvatarScaler>();
		    if (avatarScaler != null)
		    {
			    avatarScaler.SetAvatar(AvatarNavigator.Instance.gameObject);
		    }

            AdventureState.Instance.QuestState.CheckForBrokenQuests();
            
            GameObject mapCamera = GameObject.FindGameObjectWithTag("MainCamera"); // Camera.main would fail here, since the camera has not been activated yet
		    if (mapCamera == null)
		    {
			    Debug.LogError("Map scene should include camera tagged with MainCamera! (Use the 'Map Camera' prefab.)");
		    }
		    else
		    {
			    mapCamera.GetComponent<Camera>().enabled = true;
			    loadingCamera.SetActive(false);
		    }

		    FollowTransform cameraFollow = mapCamera.GetComponent<FollowTransform>();
		    if (cameraFollow != null)
		    {
			    cameraFollow.UpdatePosition();
		    }
		    loadingIcon.SetActive(false);
            EnableInputs = true;
		    // Starts the reveal centred on the avatar after inputs are re-enabled; this zoom-out
		    // cannot be cancelled.
		    ZoomOutFrom(AvatarNavigator.Instance.transform.position);
            
            if (zoomCameraDistance)
            {
                MapCamera cam = mapCamera.GetComponent<MapCamera>();
                if(cam != null)
                {
                    cam.OverrideOrbitDistance(70f);
                }
            }

            if (MapScreen.UseCardQueue != null)
            {
                // The queue is cleared before use so the card plays only once, even if this map
                // loads again.
                Card queuedCard = MapScreen.UseCardQueue;
                MapScreen.UseCardQueue = null;
                yield return StartCoroutine(UseCard(queuedCard, 1f));
                queuedCard = null;
            }
        }

	    private void UpdateCoinCounter(Transform levelTransform)
	    {
		    // For example, with LastCoinCount 40 and CoinCount 55, 15 coins fly from the level
		    // node to the avatar, starting the counter at 40. Without a level transform they start
		    // at the avatar. LastCoinCount is then set to 55 whether or not anything was spawned.
		    int coindiff = PlayerHandler.CurrentPlayer.progress.CoinCount - AdventureState.Instance.LastCoinCount;
		    if (coindiff != 0)
		    {
			    Vector3 avatarPos = AvatarNavigator.Instance.transform.position;
			    Vector3 levelPos;
                if (levelTransform != null)
			    {
                    levelPos = levelTransform.position;
                }
			    else
			    {
                    levelPos = avatarPos;
			    }

                //This gets the UI coin to move to the already updated score shown at the UI.
                collectibleRewards.SpawnCollectibles(AdventureState.Instance.LastCoinCount, coindiff, levelPos, avatarPos, 0.55f);
		    }
		    AdventureState.Instance.LastCoinCount = PlayerHandler.CurrentPlayer.progress.CoinCount;
	    }

	    /// <summary>
	    /// The level cheat saves and leaves for player selection.
	    /// </summary>
	    protected internal override void ProcessLevelCheat()
	    {
		    Save();
		    Game.Instance.ActivateModule(SceneName.PlayerSelection);
	    }

        /// <summary>
        /// Excludes the loaded scene so that, with more than one scene, a random pick changes the
        /// map. List.Remove compares strings case-sensitively, unlike the match in ChooseNextMap.
        /// </summary>
        public string GetRandomMapName()
        {
            List<string> mapList = new List<string>();
            foreach (SceneField scene in mapScenes.sceneAssets)
            {
                mapList.Add(scene);
            }
            if (!string.IsNullOrEmpty(currentSceneName))
            {
                mapList.Remove(currentSceneName);
            }
            return mapList[Random.Range(0, mapList.Count)];
        }

        public void ChangeMapScene(string sceneName)
        {
            Debug.Log("<color=orange>Loading map scene</color> " + sceneName);
            StartCoroutine(MapSceneChangeRoutine(sceneName));
        }

        /// <summary>
        /// Reads currentSceneName before LoadMapScene overwrites it. The view is covered and
        /// collectibles are reset, the map's additional scenes are unloaded before the map scene
        /// itself, and only then is the new map loaded.
        /// </summary>
        private IEnumerator MapSceneChangeRoutine(string mapName)
        {
            Camera.main.enabled = false;
            loadingCamera.SetActive(true);

            Scene mapScene = SceneManager.GetSceneByName(currentSceneName);
            loadingIcon.SetActive(true);
	        if(collectibleRewards != null)
	        {
		        collectibleRewards.ResetCollectibles();
	        }
            yield return StartCoroutine(currentMap.UnloadAdditionalScenes());
            yield return SceneManager.UnloadSceneAsync(mapScene);
            yield return LoadMapScene(mapName);
        }

        /// <summary>
        /// A new zoom replaces any running one: the old tween is stopped and its callback
        /// overwritten, so it never runs. The fill goes linearly from 6 to 0 over the duration,
        /// centred where the target appears on screen, found by mapping map camera world to
        /// viewport to GUI camera world while keeping the wrapper's z. Inputs are not re-enabled
        /// here.
        /// </summary>
        private void ZoomAndInvoke(Vector3 zoomTarget, DefaultDelegate callback, bool allowCancel, float duration = 0.75f)
	    {
            allowZoomCancel = allowCancel;
            zoomCallback = callback;

		    if (zoomTweenID != 0)
		    {
			    GoKitLite.instance.stopTween(zoomTweenID);
		    }
		    if (zoomSound != null)
		    {
			    if (zoomPlayingSound != null && zoomPlayingSound.isPlaying)
			    {
				    zoomPlayingSound.Stop();
			    }
			    zoomPlayingSound = SoundEngine.Instance.Play(zoomSound, 0.75f, 1f);
		    }

		    EnableInputs = false;
		    zoomFill.Zoom = 6f;
		    zoomFill.gameObject.SetActive(true);
		    zoomFill.Wrapper.gameObject.SetActive(true);
		    Vector3 vp = currentMap.MapCamera.WorldToViewportPoint(zoomTarget);
		    Vector3 wp = guiCamera.ViewportToWorldPoint(vp);
		    zoomFill.Wrapper.position = new Vector3(wp.x, wp.y, zoomFill.Wrapper.position.z);

		    var tween = GoKitLite.instance.propertyTween(new FloatTweenProperty(zoomFill, "Zoom", 0f, false), duration)
			    .setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
            zoomTweenID = tween.getId(); 
            tween.setCompletionHandler(delegate (Transform tr)
            {
                if (zoomCallback != null)
                {
                    zoomCallback();
                }
			    zoomTweenID = 0;
                zoomCallback = null;
            });
        }

        /// <summary>
        /// The reverse of ZoomAndInvoke: the fill goes from 0 to 6 around the target with no
        /// callback, and both fill objects are hidden on completion.
        /// </summary>
        private void ZoomOutFrom(Vector3 zoomTarget, float duration = 0.75f)
        {
            allowZoomCancel = false;
            zoomCallback = null;

            if (zoomTweenID != 0)
            {
                GoKitLite.instance.stopTween(zoomTweenID);
            }

            zoomFill.Zoom = 0f;
            zoomFill.gameObject.SetActive(true);
            zoomFill.Wrapper.gameObject.SetActive(true);
            Vector3 vp = currentMap.MapCamera.WorldToViewportPoint(zoomTarget);
            Vector3 wp = guiCamera.ViewportToWorldPoint(vp);
            zoomFill.Wrapper.position = new Vector3(wp.x, wp.y, zoomFill.Wrapper.position.z);

            var tween = GoKitLite.instance.propertyTween(new FloatTweenProperty(zoomFill, "Zoom", 6f, false), duration)
	            .setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
            zoomTweenID = tween.getId();
            tween.setCompletionHandler(delegate (Transform tr)
            {
                zoomTweenID = 0;
                zoomFill.gameObject.SetActive(false);
                zoomFill.Wrapper.gameObject.SetActive(false);
            });
        }

        public bool IsZoomInProgress()
	    {
		    return zoomTweenID != 0;
	    }

	    /// <summary>
	    /// GoKitLite may already be gone when this runs from OnDestroy, hence the instance check.
	    /// The zoom sound is stopped even if no tween was running.
	    /// </summary>
	    private void CancelZoom()
	    {
		    if (zoomTweenID != 0)
		    {
			    if(GoKitLite.HasInstance)
                {
				    GoKitLite.instance.stopTween(zoomTweenID);
			    }
			    zoomTweenID = 0;
                zoomCallback = null;

                if (zoomFill != null)
                {
                    if (zoomFill.HasWrapper)
                    {
                        zoomFill.Wrapper.gameObject.SetActive(false);
                    }
                    zoomFill.gameObject.SetActive(false);
                }
		    }
		    if (zoomPlayingSound != null && zoomPlayingSound.isPlaying)
		    {
			    zoomPlayingSound.Stop();
		    }
	    }

        /// <summary>
        /// Unknown statuses fall through to the walkable colour. An invalid path switches to the
        /// unpassable emitter, and nothing is emitted if that emitter is unset.
        /// </summary>
        public void VisualizeClick(Vector3 worldPos, NavMeshPathStatus pathStatus)
        {
            ParticleSystem ps = clickEffectEmitter;
            Color usedColor;
            switch (pathStatus)
            {
                default:
                case NavMeshPathStatus.PathComplete:
	                usedColor = walkableEffectColor;
	                break;
                case NavMeshPathStatus.PathPartial:
	                usedColor = partiallyWalkableEffectColor;
	                break;
                case NavMeshPathStatus.PathInvalid:
	                usedColor = nonWalkableEffectColor;
	                ps = UnpassableClickEffectEmitter;
	                break;
            }
            if (ps != null)
            {
                Vector3 upVector = Vector3.up;
                int instanceID;
                // The terrain query starts one unit above the click. Its out values replace
                // worldPos and upVector before the particle is placed. The debug lines only show
                // in the editor's scene view.
                if (PlaceOnTerrain.GetTerrainPlacement(worldPos + Vector3.up, out worldPos, out upVector, out instanceID, terrainLayer, 0.05f))
                {
                    Debug.DrawLine(worldPos, worldPos + upVector * 3f, Color.green, 1f);
                }
                else
                {
                    Debug.DrawLine(worldPos, worldPos + upVector * 3f, Color.red, 1f);
                }

                ParticleSystem.EmitParams ep = new ParticleSystem.EmitParams();
                // The particle sits half a unit along the up vector, using the emitter's constant
                // size and lifetime but the status colour.
                ep.position = worldPos + upVector * 0.5f;
                ep.velocity = Vector3.zero;
                ep.startSize = ps.main.startSize.constant;
                ep.startLifetime = ps.main.startLifetime.constant;
                ep.startColor = usedColor;
                ps.Emit(ep, 1);
            }
        }

        public void SetAvatarWarping(bool enabled)
        {
            AvatarWarping = enabled;
        }

        /// <summary>
        /// Gives internal callers access to the base class's level-queue handling.
        /// </summary>
        internal void ConsumeLevelQueue()
        {
            HandleLevelQueue();
        }

        /// <summary>
        /// While the inventory is open the map camera, avatar and sun are switched off. Map
        /// renderers are disabled one by one, and only those that were enabled are recorded, so
        /// closing the inventory re-enables exactly those renderers and leaves the rest off.
        /// </summary>
        private void InventoryOpenedOrClosed(bool open)
	    {
		    if (currentMap != null)
		    {
                currentMap.MapCamera.gameObject.SetActive(!open);
                AvatarNavigator.Instance.gameObject.SetActive(!open);
			    if (currentMap.sunLight != null)
			    {
				    currentMap.sunLight.enabled = !open;
			    }

			    //I can't get LODs to work after I have disabled the map Camera. Thus, we are disabling the renderers instead
			    if (open == true)
			    {
				    //Store all map renderers and disable them

				    if (mapRendererList == null)
				    {
					    mapRendererList = new List<Renderer>(256);
				    }
				    if (rendererTempList == null)
				    {
					    rendererTempList = new List<Renderer>(128);
				    }

				    GameObject[] mapRoots = SceneManager.GetSceneByName(currentSceneName).GetRootGameObjects();
				    foreach (GameObject root in mapRoots)
				    {
					    // Root objects carrying any hide flags are left out of the collection.
					    if (root.hideFlags != HideFlags.None)
					    {
						    continue;
					    }
					    rendererTempList.Clear();
					    root.GetComponentsInChildren<Renderer>(false, rendererTempList);

					    // The loop runs backwards so that RemoveAt does not skip the element after
					    // each removal.
					    for (int i = rendererTempList.Count - 1; i >= 0; i--)
					    {
						    if (rendererTempList[i].enabled == false)
						    {
							    rendererTempList.RemoveAt(i);
						    }
					    }
					    mapRendererList.AddRange(rendererTempList);
				    }

				    foreach (Renderer r in mapRendererList)
				    {
					    r.enabled = false;
				    }
				    if (Game.IsDebugBuild)
				    {
					    print(" --- FOUND " + mapRendererList.Count + " map renderers!");
				    }
			    }
			    else
			    {
				    //Enable the previously stored map renderers, clear list

				    foreach (Renderer r in mapRendererList)
				    {
					    // Renderers destroyed while the inventory was open compare equal to null
					    // in Unity and are skipped.
					    if (r == null || r.gameObject == null)
					    {
						    continue;
					    }
					    r.enabled = true;
				    }
				    mapRendererList.Clear();
				    rendererTempList.Clear();
			    }
            }
        }

        
	}
}
