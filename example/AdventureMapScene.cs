// The adventure map screen, as its scene file would hold it: the level selector that loads the map scenes, with its
// cameras, HUD buttons, coin counter, gem rewards, radial level menu, inventory, spinning card, shop dialog, zoom fill,
// avatar scaler and the menus.
using QuateVia;
using QuateVia.adventuremap;
using QuateVia.avatar;
using QuateVia.avatar.items;
using QuateVia.levelselector.map;
using QuateVia.ui.menus;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static QuateViaHost.MenuScenes;

namespace QuateViaHost
{
    public static class AdventureMapScene
    {
        /// <summary>
        /// Built lazily by MapStore and reused by every later Build, so each map screen's store
        /// button is handed the same shop object.
        /// </summary>
        private static ShopInventory mapStore;
        /// <summary>
        /// Particle colour count last seen for each click effect, read by Report to tell new bursts
        /// from old ones; a missing key counts as zero.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<ParticleSystem, int> shown = new System.Collections.Generic.Dictionary<ParticleSystem, int>();
        /// <summary>
        /// Every map object Report has already printed; entries are never removed, so a given
        /// GameObject is printed at most once for the program's life.
        /// </summary>
        private static readonly System.Collections.Generic.HashSet<GameObject> seen = new System.Collections.Generic.HashSet<GameObject>();
        /// <summary>
        /// Moving state from the previous Report call, so only changes between walking and standing
        /// are printed.
        /// </summary>
        private static bool avatarMoving;
        /// <summary>
        /// Map instance last announced by Report; a different instance, once it has a save name,
        /// triggers one new announcement.
        /// </summary>
        private static AdventureMap shownMap;

        public static void Register()
        {
            // Build runs each time the host constructs this scene, so everything below is created
            // anew on each load except the cached map store.
            Host.RegisterScene("AdventureMap", Build);
        }

        private static void Build()
        {
            // The selector is the hub: many objects below are created and then handed to it
            // through Host.Set or its public fields.
            AdventureMapLevelSelector selector = new GameObject("AdventureMapLevelSelector").AddComponent<AdventureMapLevelSelector>();
            // Inside namespace QuateViaHost the bare MapScenes resolves to the host's own class,
            // so its Names array is converted in order into one SceneField per name; the
            // adventure-map type of the same name has to be written out in full.
            selector.mapScenes = new QuateVia.adventuremap.MapScenes { sceneAssets = System.Array.ConvertAll(MapScenes.Names, n => new SceneField { sceneName = n }) };
            selector.questAssets = QuestContent.Assets();
            // Both click effects come from Effect with playOnAwake turned off, so they emit only
            // when something plays them.
            Host.Set(selector, "clickEffectEmitter", Effect("ClickEffect"));
            Host.Set(selector, "UnpassableClickEffectEmitter", Effect("UnpassableClickEffect"));

            GameObject guiCamera = new GameObject("GUICamera", typeof(Camera));
            guiCamera.tag = "GUICamera";
            // Depth 10 makes this camera render after any camera with a lower depth.
            guiCamera.GetComponent<Camera>().depth = 10f;
            Host.Set(selector, "guiCamera", guiCamera.GetComponent<Camera>());
            Host.Set(selector, "audioListener", new GameObject("AudioListener", typeof(AudioListener)).GetComponent<AudioListener>());
            GameObject loadingCamera = new GameObject("LoadingCamera", typeof(Camera));
            // The selector receives the GameObject itself rather than its Camera, and the object
            // starts switched off.
            loadingCamera.SetActive(false);
            Host.Set(selector, "loadingCamera", loadingCamera);
            // 44100 samples at 44100 Hz on one channel make a one-second clip with no sample data
            // written into it; the CardUse clip below is 22050 samples, half a second.
            Host.Set(selector, "zoomSound", AudioClip.Create("Zoom", 44100, 1, 44100, false));
            Host.Set(selector, "cardUseAudio", AudioClip.Create("CardUse", 22050, 1, 44100, false));
            new GameObject("EventSystem", typeof(EventSystem));

            // A null parent makes a root object; Ui sets world positions, so every coordinate in
            // this scene is an absolute point in a 1280×720 layout centred at (640, 360).
            GameObject canvas = Ui("MapCanvas", null, 640f, 360f, 1280f, 720f);
            GameObject buttons = Ui("ButtonsHolder", canvas, 640f, 360f, 1280f, 720f);
            // The CanvasGroup on the holder controls alpha and interactivity for all HUD buttons
            // under it at once.
            buttons.AddComponent<CanvasGroup>();
            Host.Set(selector, "buttonsHolder", buttons);
            GameObject menuButton = Ui("MenuButton", buttons, 60f, 660f, 80f, 80f);
            OpenMenu openMenu = menuButton.AddComponent<OpenMenu>();
            menuButton.AddComponent<ClickOnEsc>();
            Host.Set(selector, "menuButton", menuButton);

            GameObject zoomFill = Ui("ZoomFill", canvas, 640f, 360f, 1280f, 720f);
            // The wrapper is a 100×100 child at the screen centre inside the full-screen fill.
            Host.Set(zoomFill.AddComponent<ZoomFill>(), "wrapper", Ui("ZoomWrapper", zoomFill, 640f, 360f, 100f, 100f).transform);
            Host.Set(selector, "zoomFill", zoomFill.GetComponent<ZoomFill>());
            Host.Set(selector, "loadingIcon", Ui("LoadingIcon", canvas, 640f, 360f, 100f, 100f));

            // Top right: a 160×50 box centred at (1180, 680), with its count text placed at the
            // same point.
            CoinCounterNew coinCounter = Ui("CoinCounter", canvas, 1180f, 680f, 160f, 50f).AddComponent<CoinCounterNew>();
            Host.Set(coinCounter, "text", Text("CoinCount", coinCounter.gameObject, 1180f, 680f));
            Host.Set(selector, "coinCounter", coinCounter);
            // The same counter goes to the gem rewards, so rewards and HUD share one coin counter.
            selector.collectibleRewards = CollectibleRewards(coinCounter, canvas);

            GameObject revert = NewButton("RevertScaleButton", buttons, 1220f, 160f).gameObject;
            RevertAvatarScale revertScale = revert.AddComponent<RevertAvatarScale>();
            // The button's click calls Revert on the component added to that same button.
            revert.GetComponent<Button>().onClick.AddListener(revertScale.Revert);
            GameObject[] sprites = new GameObject[4];
            // Four 40×40 sprites, all stacked on the button's own point (1220, 160).
            for (int i = 0; i < sprites.Length; i++)
                sprites[i] = Ui("ScaleSprite" + i, revert, 1220f, 160f, 40f, 40f);
            Host.Set(revertScale, "sprites", sprites);
            // Hidden once wired; the selector keeps a reference to the hidden object.
            revert.SetActive(false);
            Host.Set(selector, "revertAvatarScaleButton", revert);
            // A root object holding only TimedAvatarScaler; no other line in this scene references
            // it.
            new GameObject("AvatarScaler", typeof(TimedAvatarScaler));

            GameObject radial = Ui("RadialLevelMenu", canvas, 640f, 360f, 0f, 0f);
            Button template = NewButton("LevelChoiceTemplate", radial, 640f, 360f);
            // The template stays inactive; it is handed to the radial menu as its buttonTemplate.
            template.gameObject.SetActive(false);
            selector.radialLevelMenu = radial.AddComponent<RadialLevelMenu>();
            Host.Set(selector.radialLevelMenu, "buttonTemplate", template);
            radial.SetActive(false);

            // Builds the inventory panel, its open and close buttons and the spinning card, and
            // hands them to the selector.
            Inventory(selector, canvas, buttons);

            GameObject dialog = Ui("ChooseShopDialog", canvas, 640f, 360f, 600f, 400f);
            ChooseShopDialog chooseShop = dialog.AddComponent<ChooseShopDialog>();
            Button store = NewButton("MapStoreButton", dialog, 640f, 400f);
            // MapStore returns the same cached shop on every call, so repeated map screens share
            // one store.
            store.gameObject.AddComponent<ShopButton>().shopInventoryPrefab = MapStore();
            // The lambda captures this dialog and button and passes the button's GameObject to
            // OpenShop on click.
            store.onClick.AddListener(() => chooseShop.OpenShop(store.gameObject));
            NewButton("CancelShopButton", dialog, 640f, 250f).onClick.AddListener(chooseShop.CancelShop);
            dialog.SetActive(false);
            selector.chooseShopDialog = dialog;
            // Adds the conversation view and the completion banner to this canvas and returns the
            // banner; being created after the other canvas children, they draw over them.
            selector.questCompletionBanner = QuestContent.AddToMapScreen(canvas);

            // A second root, separate from the map canvas, holds the menus.
            GameObject menus = Ui("MenuCanvas", null, 640f, 360f, 1280f, 720f);
            // BuildMenus adds the MenuManager to this root, which the GetComponent call below
            // relies on, so this call must come first.
            PlayerGroupsMenu menu = BuildMenus(menus);
            Button close = NewButton("CloseMenusButton", menu.gameObject, 1220f, 660f);
            close.onClick.AddListener(menus.GetComponent<MenuManager>().LeaveMenus);
            close.gameObject.AddComponent<ClickOnEsc>();
            // Starts hidden; the OpenMenu component on the HUD menu button receives it next.
            menu.gameObject.SetActive(false);
            Host.Set(openMenu, "menu", menu);
        }

        /// <summary>
        /// canvas is the map canvas and buttons the HUD holder, so the inventory button falls under
        /// the holder's CanvasGroup.
        /// </summary>
        private static void Inventory(AdventureMapLevelSelector selector, GameObject canvas, GameObject buttons)
        {
            GameObject panel = Ui("Inventory", canvas, 640f, 360f, 1280f, 720f);
            InventoryHandler inventory = panel.AddComponent<InventoryHandler>();
            GameObject cards = Ui("InventoryCards", panel, 640f, 480f, 1200f, 420f);
            // Cells are 150×200, the same size as the spinning map card made below.
            Host.Set(cards.AddComponent<GridLayoutGroup>(), "m_CellSize", new Vector2(150f, 200f));
            Host.Set(inventory, "cardsHolder", cards.transform);
            // The selected card must exist before the use button, which is parented to it and then
            // handed to it.
            inventory.selectedCard = Ui("SelectedCard", panel, 640f, 150f, 300f, 100f).AddComponent<SelectedCard>();
            Button use = NewButton("UseCardButton", inventory.selectedCard.gameObject, 640f, 150f);
            use.onClick.AddListener(inventory.UseSelectedCard);
            Host.Set(inventory.selectedCard, "useButton", use);

            Button open = NewButton("InventoryButton", buttons, 1220f, 60f);
            InventoryActivator activator = open.gameObject.AddComponent<InventoryActivator>();
            // Open and close both go through the activator, which also receives the panel.
            open.onClick.AddListener(activator.OpenInventory);
            Host.Set(activator, "inventory", panel);
            Button close = NewButton("CloseInventoryButton", panel, 1220f, 660f);
            close.onClick.AddListener(activator.CloseInventory);
            // Esc clicks this close button, as with the menu close button.
            close.gameObject.AddComponent<ClickOnEsc>();
            panel.SetActive(false);
            // AvatarButtonManager goes on the HUD holder and receives the inventory button.
            Host.Set(buttons.AddComponent<AvatarButtonManager>(), "inventoryButton", open);
            Host.Set(selector, "inventory", inventory);
            Host.Set(selector, "inventoryActivator", activator);

            GameObject spinning = Ui("SpinningMapCard", canvas, 640f, 360f, 150f, 200f);
            Host.Set(selector, "spinningMapCard", spinning.AddComponent<MapCard>());
            // The spinning card starts hidden at the screen centre.
            spinning.SetActive(false);
        }

        /// <summary>
        /// The gem rewards: the gem prefab (graphics with an outline), the effect on the avatar and the fading counter.
        /// </summary>
        private static CollectibleRewards CollectibleRewards(CoinCounterNew coinCounter, GameObject canvas)
        {
            // An inactive holder: the gem and the avatar effect placed under it stay dormant in
            // the scene and serve as templates.
            GameObject prefabs = new GameObject("MapScreenPrefabs");
            prefabs.SetActive(false);
            GameObject gem = new GameObject("Gem");
            gem.transform.SetParent(prefabs.transform, false);
            // Gem → Graphics → Outline, each level a MeshRenderer with no mesh assigned.
            GameObject graphics = new GameObject("Graphics", typeof(MeshRenderer));
            graphics.transform.SetParent(gem.transform, false);
            new GameObject("Outline", typeof(MeshRenderer)).transform.SetParent(graphics.transform, false);
            ParticleSystem effect = Effect("AvatarGemEffect");
            effect.transform.SetParent(prefabs.transform, false);

            GameObject fading = Ui("FadingCoinCounter", canvas, 640f, 600f, 200f, 60f);
            fading.AddComponent<Animator>();
            fading.AddComponent<CanvasGroup>();
            // The count text sits 60 units right of the gem icon at (600, 600).
            Text("FadingCount", fading, 660f, 600f);
            GameObject fadingGem = Ui("Gem", fading, 600f, 600f, 40f, 40f);
            fadingGem.AddComponent<MeshRenderer>();
            new GameObject("GemFill", typeof(MeshRenderer)).transform.SetParent(fadingGem.transform, false);

            CollectibleRewards rewards = new GameObject("CollectibleRewards").AddComponent<CollectibleRewards>();
            Host.Set(rewards, "collectiblePrefab", gem);
            Host.Set(rewards, "avatarEffectPrefab", effect);
            Host.Set(rewards, "coinCounter", coinCounter);
            Host.Set(rewards, "fadingCoinCounter", fading.transform);
            // Shifting 1 left by the layer index sets only that bit, so the mask matches the
            // terrain layer alone; layer 8, say, would give 256.
            Host.Set(rewards, "terrainLayer", (LayerMask)(1 << Scenes.TerrainLayer));
            return rewards;
        }

        private static ParticleSystem Effect(string name)
        {
            // A new root GameObject at the origin with a ParticleSystem; playOnAwake is turned off
            // so it stays idle until played.
            ParticleSystem effect = new GameObject(name, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
            Host.Set(effect, "playOnAwake", false);
            return effect;
        }

        /// <summary>
        /// What the player sees on the map that the game does not log: which map it is, the objects that appear on it
        /// (level nodes and what random nodes spawned), the click effect's colour, the avatar walking.
        /// </summary>
        internal static void Report()
        {
            // Announces each map instance once; while SaveName is null or no avatar exists,
            // shownMap is left unchanged and the check repeats on the next call.
            if (AdventureMap.HasInstance && AdventureMap.Instance != shownMap && AdventureMap.Instance.SaveName != null && AvatarNavigator.HasInstance)
            {
                shownMap = AdventureMap.Instance;
                Vector3 a = AvatarNavigator.Instance.transform.position;
                // Only x and z are printed, rounded to whole units by the "0" format.
                System.Console.WriteLine("host: map " + shownMap.SaveName + ", avatar at (" + a.x.ToString("0") + ", " + a.z.ToString("0") + ")");
            }
            // FindObjectsOfType returns only active objects, so a spawned object is printed the
            // first time it is found active.
            foreach (QuateVia.adventuremap.serialization.DynamicMapObject shownObject in Object.FindObjectsOfType<QuateVia.adventuremap.serialization.DynamicMapObject>())
            {
                Vector3 p = shownObject.transform.position;
                // HashSet.Add returns false for objects already present, so later calls do not
                // print them again.
                if (seen.Add(shownObject.gameObject))
                    System.Console.WriteLine("host: map shows " + shownObject.name + " at (" + p.x.ToString("0") + ", " + p.z.ToString("0") + ")");
            }
            foreach (string name in new[] { "ClickEffect", "UnpassableClickEffect" })
            {
                GameObject effect = GameObject.Find(name);
                // GameObject.Find sees only active objects; a missing effect is skipped and its
                // stored count is left as it was.
                if (effect == null)
                    continue;
                Color32[] colors = Host.ParticleColors(effect.GetComponent<ParticleSystem>());
                int before;
                // On first sight TryGetValue leaves before at 0, so any colours already present
                // count as new.
                shown.TryGetValue(effect.GetComponent<ParticleSystem>(), out before);
                // Prints only when the list grew since the last call, and then only the newest
                // entry's colour.
                if (colors.Length > before)
                {
                    Color32 c = colors[colors.Length - 1];
                    // Red channel 0 reads as green, else green channel 0 as red, else yellow: (0,
                    // 255, 0) is green, (255, 0, 0) red, (255, 255, 0) yellow.
                    System.Console.WriteLine("host: " + name + " " + (c.r == 0 ? "green" : c.g == 0 ? "red" : "yellow"));
                }
                // The count is stored even when it shrank, so later growth is measured from the
                // smaller number.
                shown[effect.GetComponent<ParticleSystem>()] = colors.Length;
            }
            // Without an avatar this is false.
            bool moving = AvatarNavigator.HasInstance && AvatarNavigator.Instance.GetComponent<AvatarLocomotion>().IsMoving;
            // Prints only on a change; if the avatar vanishes while moving nothing is printed, but
            // avatarMoving still falls back to false below.
            if (moving != avatarMoving && AvatarNavigator.HasInstance)
            {
                Vector3 p = AvatarNavigator.Instance.transform.position;
                System.Console.WriteLine("host: avatar " + (moving ? "walks from" : "stops at") + " (" + p.x.ToString("0") + ", " + p.z.ToString("0") + ")");
            }
            avatarMoving = moving;
        }

        /// <summary>
        /// The map's shop, kept for the program's life: the shop scene shows it after the map scene is gone.
        /// </summary>
        private static ShopInventory MapStore()
        {
            // Unity's == treats a destroyed object as null, so a store that was destroyed is
            // rebuilt here.
            if (mapStore == null)
            {
                GameObject root = new GameObject("MapShops");
                // The root is inactive, so the store under it stays dormant, and DontDestroyOnLoad
                // keeps it across scene loads.
                root.SetActive(false);
                Object.DontDestroyOnLoad(root);
                mapStore = new GameObject("MapStore", typeof(RectTransform)).AddComponent<ShopInventory>();
                mapStore.transform.SetParent(root.transform, false);
                // Flags joined with |: the store covers both categories and both features.
                mapStore.categories = CardCategory.MAP | CardCategory.INVENTORY;
                mapStore.features = CardFeature.Colorable | CardFeature.Consumable;
            }
            return mapStore;
        }
    }
}
