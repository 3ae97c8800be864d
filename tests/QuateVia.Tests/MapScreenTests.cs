/*
 * Drives the adventure map through host input and frames. It covers opening and zooming out,
 * walking and click feedback, choosing and finishing levels, portals between maps, inventory
 * cards, queued levels, and reloading saved map state after a restart. Until is the waiting
 * primitive: it steps frames until a condition holds and then asserts it. StartAgain restarts the
 * host over the same data folder, so whatever the first run saved is loaded by the second.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuateVia.adventuremap;
using QuateVia.adventuremap.serialization;
using QuateVia.avatar;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.levelselector.map;
using QuateVia.player;
using QuateVia.sound;
using QuateViaHost;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace QuateVia.Tests
{
    public class MapScreenTests : GameTest
    {
        /// <summary>
        /// This is the default build for OpenMap. The portal test relies on its map scene list
        /// having exactly one map besides the starting one.
        /// </summary>
        private const GameID NoQuests = GameID.GL_Kirjain_Aanne_at_home;

        private static AdventureMapLevelSelector Selector
        {
            get { return AdventureMapLevelSelector.Instance; }
        }

        private static Transform Avatar
        {
            get { return AvatarNavigator.Instance.transform; }
        }

        private static PlayerProgress Progress
        {
            get { return PlayerHandler.CurrentPlayer.progress; }
        }

        /// <summary>
        /// Starts the build and waits until its map is shown (loaded, zoomed out).
        /// </summary>
        private void OpenMap(GameID gameID = NoQuests)
        {
            StartGame(gameID);
            WaitForMap();
        }

        private static void WaitForMap()
        {
            // The map counts as shown once the map and the avatar exist and the ZoomFill object is
            // gone, which marks the end of the zoom-out.
            Until(() => AdventureMap.HasInstance && AvatarNavigator.HasInstance && GameObject.Find("ZoomFill") == null);
        }

        private void StartAgain(GameID gameID)
        {
            // Unlike the constructor, the restart keeps dataFolder and does not set a new log, so
            // the test goes on reading lines from the second run in the same log.
            Host.Quit();
            Host.Reset();
            Host.PersistentDataPath = dataFolder;
            Scenes.Register();
            GInput.ClearEscapeHandlers();
            OpenMap(gameID);
        }

        private static void Until(Func<bool> condition, int maxFrames = 1500)
        {
            // Steps one frame at a time for at most maxFrames (1500 by default), then asserts once
            // more, so a timeout fails the test instead of letting it go on.
            for (int i = 0; i < maxFrames && !condition(); i++)
                Frames(1);
            Assert.True(condition());
        }

        /// <summary>
        /// As the host's click: the pointer onto the object (through the main camera unless it is UI), press, release.
        /// </summary>
        private static void Key(KeyCode key)
        {
            // This is the same press, frame, release, frame sequence used in the level tests.
            Host.Key(key, true);
            Frames(1);
            Host.Key(key, false);
            Frames(1);
        }

        private static MapLevelNode NodeNearest(Vector3 position)
        {
            // Only star nodes whose MapObjectClickable is enabled are considered, ranked by
            // straight 3D distance. First throws if no node qualifies.
            return AdventureMap.Instance.NodeManager.LevelStarNodes.Where(n => n.GetComponent<MapObjectClickable>().enabled).OrderBy(n => Vector3.Distance(n.transform.position, position)).First();
        }

        private static float FlatDistance(Vector3 a, Vector3 b)
        {
            // Distance on the ground plane only, so the height difference between the avatar and a
            // node does not count.
            return new Vector3(a.x - b.x, 0f, a.z - b.z).magnitude;
        }

        private static Color32 LastParticle(string effect)
        {
            // Reads the colour of the last particle the host reports for the named effect, which
            // shows how the latest click was drawn.
            return Host.ParticleColors(GameObject.Find(effect).GetComponent<ParticleSystem>()).Last();
        }

        private static void WalkToLevelMenu(GameObject node)
        {
            // The click walks the avatar to the node, and the first level choice button appears
            // once the node is reached.
            Click(node);
            Until(() => GameObject.Find("LevelChoice1") != null);
        }

        /// <summary>
        /// Chooses the first level offered and answers right until the map is back.
        /// </summary>
        private static void PlayFirstChoice()
        {
            Click("LevelChoice1");
            // Waiting for the map to go first matters: otherwise the next Until would see the old
            // map and stop at once. After that, Y is pressed each frame until the map is back.
            Until(() => !AdventureMap.HasInstance);
            Until(() =>
            {
                Key(KeyCode.Y);
                return AdventureMap.HasInstance;
            });
            WaitForMap();
        }

        private static int[] MapObjectIDs()
        {
            // Sorted IDs of all saveable objects, inactive ones included, so two loads of a map
            // can be compared regardless of child order.
            return AdventureMap.Instance.GetComponentsInChildren<SaveableMapObject>(true).Select(o => o.mapObjectID).OrderBy(i => i).ToArray();
        }

        [Fact]
        public void OpeningTheMapStartsANewOneFollowsTheAvatarZoomsOutAndLoadsItAgain()
        {
            StartGame(NoQuests);
            Until(() => AdventureMap.HasInstance && AvatarNavigator.HasInstance);
            ZoomFill zoom = Object.FindObjectOfType<ZoomFill>();
            // Before WaitForMap, ZoomFill is still present and zoomed in below 1. Once the map is
            // shown, its zoom is 6.
            Assert.True(zoom.Zoom < 1f);
            WaitForMap();
            Assert.Equal(6f, zoom.Zoom);
            string map = AdventureState.Instance.CurrentMap;
            Assert.Contains(map, QuateViaHost.MapScenes.Names);
            // The save name is the map scene name plus "#1" for the first instance of that map.
            Assert.Equal(map + "#1", AdventureMap.Instance.SaveName);
            // The camera is expected to follow the avatar at a distance of about 15, both here and
            // again after the walk 60 frames later.
            Assert.InRange(Vector3.Distance(Camera.main.transform.position, Avatar.position), 14.9f, 15.1f);

            WalkToLevelMenu(NodeNearest(Avatar.position + Vector3.right * 10f).gameObject);
            Frames(60);
            Assert.InRange(Vector3.Distance(Camera.main.transform.position, Avatar.position), 14.9f, 15.1f);
            Vector3 avatar = Avatar.position;
            int[] objects = MapObjectIDs();

            // After the restart, the saved state is loaded: same instance name, same object IDs,
            // and the avatar back within 0.01 of where it stood.
            StartAgain(NoQuests);
            Assert.Contains("Map state loaded", log.ToString());
            Assert.Equal(map + "#1", AdventureMap.Instance.SaveName);
            Assert.Equal(objects, MapObjectIDs());
            Assert.True(Vector3.Distance(avatar, Avatar.position) < 0.01f);
        }

        /// <summary>
        /// Clamps the avatar's x in LateUpdate, after movement for the frame has run, so it behaves
        /// like an obstacle that stops the avatar short of a node.
        /// </summary>
        private class Wall : MonoBehaviour
        {
            public float maxX;

            private void LateUpdate()
            {
                Vector3 p = transform.position;
                if (p.x > maxX)
                    transform.position = new Vector3(maxX, p.y, p.z);
            }
        }

        [Fact]
        public void WalkingShowsTheClickActivatesInReachAndFacingOrStuckIdlesWarpsAndShakes()
        {
            OpenMap();
            int idles = 0;
            AvatarNavigator.Instance.onIdleEvent.AddListener(() => idles++);
            MapLevelNode node = NodeNearest(Avatar.position);
            WalkToLevelMenu(node.gameObject);
            // A reachable click shows green. The avatar then stands within the node's activation
            // radius, and a dot product of at least 0.98 means it faces the node on the ground
            // plane.
            Assert.Equal((Color32)Color.green, LastParticle("ClickEffect"));
            Assert.InRange(FlatDistance(Avatar.position, node.transform.position), 0f, node.GetComponent<MapObjectClickable>().avatarActivationRadius);
            Vector3 toNode = node.transform.position - Avatar.position;
            Assert.InRange(Vector3.Dot(Avatar.forward, new Vector3(toNode.x, 0f, toNode.z).normalized), 0.98f, 1.001f);
            // No idle event has fired by 100 frames, and exactly one has fired by 140.
            Frames(100);
            Assert.Equal(0, idles);
            Frames(40);
            Assert.Equal(1, idles);

            // A partial path shows yellow on ClickEffect, and an invalid path shows red on the
            // separate UnpassableClickEffect.
            Selector.VisualizeClick(Avatar.position, NavMeshPathStatus.PathPartial);
            Assert.Equal((Color32)Color.yellow, LastParticle("ClickEffect"));
            Selector.VisualizeClick(Avatar.position, NavMeshPathStatus.PathInvalid);
            Assert.Equal((Color32)Color.red, LastParticle("UnpassableClickEffect"));

            MapCamera mapCamera = Camera.main.GetComponent<MapCamera>();
            Vector3 steady = mapCamera.transform.position;
            // A shake timer of 1 moves the camera. Once the timer reaches 0 and one more frame
            // runs, the camera is back within 0.001 of where it was.
            mapCamera.ShakeTimer = 1f;
            Frames(3);
            Assert.NotEqual(steady, mapCamera.transform.position);
            Until(() => mapCamera.ShakeTimer == 0f);
            Frames(1);
            Assert.True(Vector3.Distance(steady, mapCamera.transform.position) < 0.001f);

            Key(KeyCode.Escape);
            Assert.Null(GameObject.Find("LevelChoice1"));
            MapLevelNode next = NodeNearest(node.transform.position + Vector3.right * 5f);
            // The wall stops the avatar 1.8 short of the next node. The level menu still opens,
            // with the avatar held at the wall's x to three decimals.
            Avatar.gameObject.AddComponent<Wall>().maxX = next.transform.position.x - 1.8f;
            WalkToLevelMenu(next.gameObject);
            Assert.Equal(next.transform.position.x - 1.8f, Avatar.position.x, 3);
            Object.Destroy(Avatar.GetComponent<Wall>());
            Key(KeyCode.Escape);

            // Out of the activation radius the click is unpassable: the avatar stays and nothing is reached.
            Vector3 standing = Avatar.position;
            bool reached = false;
            AvatarNavigator.Instance.NavigateTo(standing + Vector3.right * 5f, null, 0.5f, () => reached = true, 0.1f);
            Frames(60);
            Assert.Equal((Color32)Color.red, LastParticle("UnpassableClickEffect"));
            Assert.Equal(standing, Avatar.position);
            Assert.False(reached);

            // The node nearest the Gate is far from the avatar. F12 turns cheats on, and an
            // Alt+Shift click then puts the avatar right on that node.
            MapLevelNode far = NodeNearest(GameObject.Find("Gate").transform.position);
            Key(KeyCode.F12);
            Assert.True(Ekapeli.CheatsEnabled);
            Host.Key(KeyCode.LeftAlt, true);
            Host.Key(KeyCode.LeftShift, true);
            Click(far.gameObject);
            Host.Key(KeyCode.LeftAlt, false);
            Host.Key(KeyCode.LeftShift, false);
            Assert.InRange(FlatDistance(Avatar.position, far.transform.position), 0f, 0.01f);

            // With cheats on, L logs the levels cheat and leads to player selection.
            Key(KeyCode.L);
            Until(() => Game.Instance.CurrentSceneName == SceneName.PlayerSelection);
            Assert.Contains("Levels cheat", log.ToString());
        }

        [Fact]
        public void ALevelChosenAtItsNodeZoomsInSavesStartsAndComesBackCompletedWithGemsAndTheGrownPath()
        {
            OpenMap();
            // The node nearest the Gate is used because finishing it activates random node 4, and
            // a new star node's path then starts from 4.
            MapLevelNode node = NodeNearest(GameObject.Find("Gate").transform.position);
            int id = node.GetComponent<SaveableMapObject>().mapObjectID;
            WalkToLevelMenu(node.gameObject);
            List<GameLevel> offered = AdventureState.Instance.GetNextPlayLevels(MapLevelNode.LEVEL_CHOICES_TO_REQUEST);
            // One LevelChoice button is shown for each level the adventure state offers.
            Assert.Equal(offered.Count, Object.FindObjectsOfType<Button>().Count(b => b.name.StartsWith("LevelChoice")));
            int coins = Progress.CoinCount;

            Click("LevelChoice1");
            // Choosing a level starts a zoom with input off. The map state is saved, the map goes
            // away, and the first offered level is the one running.
            Assert.True(Selector.IsZoomInProgress());
            Assert.False(Selector.EnableInputs);
            Until(() => !AdventureMap.HasInstance);
            Assert.Equal(offered[0].FullName, GameHandler.Instance.CurrentLevel.FullName);
            Assert.Contains("Map state saved", log.ToString());
            Until(() =>
            {
                Key(KeyCode.Y);
                return AdventureMap.HasInstance;
            });
            WaitForMap();

            // Back on the map, coins have risen, the node completion is logged, and the node
            // disappears.
            Assert.True(Progress.CoinCount > coins);
            Assert.Contains("Level node " + id + " completed", log.ToString());
            Until(() => GameObject.Find("LevelNode " + id) == null);
            Assert.True(AdventureMap.Instance.FindMapObjectByID(4).GetComponent<MapRandomNode>().Activated);
            Assert.Contains(AdventureMap.Instance.NodeManager.LevelStarNodes, n => n.OwnerPath != null && n.OwnerPath.fromID == 4);

            CoinCounterNew counter = Object.FindObjectOfType<CoinCounterNew>();
            Transform gems = Selector.collectibleRewards.transform;
            // One gem is made per coin gained times the multiplier, rounded up; for example, 3
            // coins at 1.5 gives 5 gems. The counter still shows the old coin total until the gems
            // are collected.
            Assert.Equal(Mathf.CeilToInt((Progress.CoinCount - coins) * GameSettings.adventureMapSettings.CollectibleGemsMultiplier), gems.childCount);
            Assert.Equal(coins, counter.CoinCount);
            Frames(150);
            for (int i = 0; i < gems.childCount; i++)
            {
                Transform gem = gems.GetChild(i);
                Vector3 way = gem.position - Avatar.position;
                // The target is one unit beyond the gem on the line from the avatar, so the walk
                // passes through the gem. Each gem goes inactive when collected and raises the
                // counter, which ends equal to the saved coin count.
                AvatarNavigator.Instance.NavigateTo(gem.position + new Vector3(way.x, 0f, way.z).normalized, null);
                Until(() => !gem.gameObject.activeSelf);
                Assert.True(counter.CoinCount > coins);
            }
            Assert.Equal(Progress.CoinCount, counter.CoinCount);
        }

        [Fact]
        public void PortalsChangeTheMapAfterSavingMenusSaveAndEscapeCancelsALevelZoom()
        {
            OpenMap();
            string first = AdventureState.Instance.CurrentMap;
            WalkToLevelMenu(NodeNearest(Avatar.position).gameObject);
            Click("LevelChoice1");
            Assert.True(Selector.IsZoomInProgress());
            // Escape during a level zoom cancels it. Input comes back, the zoom sound stops, and
            // no level has started 60 frames later.
            Key(KeyCode.Escape);
            Assert.False(Selector.IsZoomInProgress());
            Assert.True(Selector.EnableInputs);
            Assert.DoesNotContain(SoundEngine.Instance.GetComponentsInChildren<AudioSource>(true), s => s.clip.name == "Zoom" && s.isPlaying);
            Frames(60);
            Assert.Null(GameHandler.Instance.CurrentLevel);

            // With the saved map state removed, Escape opens the player groups menu, and the state
            // is saved again as it opens. A second Escape closes the menu.
            Progress.RemoveSetting(ProgressID.AdventureMapState);
            Key(KeyCode.Escape);
            Assert.NotNull(GameObject.Find("PlayerGroupsMenu"));
            Assert.NotNull(Progress.GetSetting<byte[]>(ProgressID.AdventureMapState, null));
            Key(KeyCode.Escape);
            Assert.Null(GameObject.Find("PlayerGroupsMenu"));

            // The avatar is warped 4 units from PortalB before the click. Escape during the portal
            // zoom neither cancels it nor opens the menu.
            AvatarNavigator.Instance.Warp(GameObject.Find("PortalB").transform.position + Vector3.right * -4f, true);
            Click("PortalB");
            Until(() => Selector.IsZoomInProgress());
            Key(KeyCode.Escape);
            Assert.True(Selector.IsZoomInProgress());
            Assert.Null(GameObject.Find("PlayerGroupsMenu"));
            Until(() => AdventureState.Instance.CurrentMap != first);
            WaitForMap();
            // Leaving saves the first map's contents under its "#1" name. The new map is the other
            // scene's instance "#2", and it holds PortalA.
            Assert.True(Progress.GetSetting(ProgressID.AdventureMapContents, new Dictionary<string, byte[]>()).ContainsKey(first + "#1"));
            Assert.Equal(QuateViaHost.MapScenes.Names.Single(n => n != first) + "#2", AdventureMap.Instance.SaveName);
            Assert.NotNull(GameObject.Find("PortalA"));

            AvatarNavigator.Instance.Warp(GameObject.Find("PortalA").transform.position + Vector3.right * 4f, true);
            // Going back through PortalA returns to the first map's "#1" instance, loaded from the
            // saved state.
            Click("PortalA");
            Until(() => AdventureState.Instance.CurrentMap == first);
            WaitForMap();
            Assert.Equal(first + "#1", AdventureMap.Instance.SaveName);
            Assert.Contains("Map state loaded", log.ToString());
        }

        private static void UseCard(string card)
        {
            // Using a card means three clicks in order: open the inventory, select the card, press
            // the use button.
            Click("InventoryButton");
            Click(card);
            Click("UseCardButton");
        }

        [Fact]
        public void MapCardsArePlayedWithInputsOffAndTheShopTicketOpensTheShopDialog()
        {
            OpenMap();
            // With no cards, the inventory button is not interactable. Setting an inventory and
            // calling UpdateButtonsAvailability enables it.
            Assert.False(GameObject.Find("InventoryButton").GetComponent<Button>().interactable);
            Progress.SetSetting(ProgressID.playerInventory, new PlayerInventory { cardPrefabIDs = { ChooseShopDialog.SHOP_CARD_ID, 100001 } });
            AvatarButtonManager.UpdateButtonsAvailability();
            AdventureMap map = AdventureMap.Instance;
            List<Renderer> shown = map.GetComponentsInChildren<Renderer>(false).Where(r => r.enabled).ToList();

            Click("InventoryButton");
            // While the inventory is open, the map camera, the avatar, the sun light and every
            // renderer shown before are all turned off. Using a card turns them back on.
            Assert.False(map.MapCamera.gameObject.activeSelf || Avatar.gameObject.activeSelf || map.sunLight.enabled);
            Assert.DoesNotContain(shown, r => r.enabled);
            Click("Compass");
            // With the Compass selected, the use button stays non-interactable.
            Assert.False(GameObject.Find("UseCardButton").GetComponent<Button>().interactable);
            Click("Shop Ticket");
            Click("UseCardButton");
            Assert.True(map.MapCamera.gameObject.activeSelf && Avatar.gameObject.activeSelf && map.sunLight.enabled);
            Assert.All(shown, r => Assert.True(r.enabled));
            // Using the shop ticket shows a spinning card with input off and removes the ticket
            // from the inventory. The shop dialog then replaces the card, and input stays off.
            Assert.NotNull(GameObject.Find("SpinningMapCard"));
            Assert.False(Selector.EnableInputs);
            Assert.Equal(new List<int> { 100001 }, Progress.GetSetting<PlayerInventory>(ProgressID.playerInventory, null).cardPrefabIDs);
            Until(() => GameObject.Find("ChooseShopDialog") != null);
            Frames(2);
            Assert.Null(GameObject.Find("SpinningMapCard"));
            Assert.False(Selector.EnableInputs);

            // Cancelling the dialog restores input and gives the shop ticket back.
            Click("CancelShopButton");
            Assert.True(Selector.EnableInputs);
            Assert.Null(GameObject.Find("ChooseShopDialog"));
            Assert.Contains(ChooseShopDialog.SHOP_CARD_ID, Progress.GetSetting<PlayerInventory>(ProgressID.playerInventory, null).cardPrefabIDs);

            UseCard("Shop Ticket");
            Until(() => GameObject.Find("ChooseShopDialog") != null);
            // Choosing the map store records 1 for it in shop progress and opens the shop scene.
            // The current map instance's contents are saved first, and the back button returns to
            // the map.
            Click("MapStoreButton");
            Assert.Equal(1, Progress.GetSetting(ProgressID.shopProgressData, new Dictionary<string, int>())["MapStore"]);
            Until(() => Game.Instance.CurrentSceneName == SceneName.Shop);
            Until(() => log.ToString().Contains("Shop MapStore sells"));
            Assert.True(Progress.GetSetting(ProgressID.AdventureMapContents, new Dictionary<string, byte[]>()).ContainsKey(AdventureState.Instance.CurrentMapInstance));
            Click("BackButton");
            Until(() => Game.Instance.CurrentSceneName == SceneName.AdventureMap);
        }

        [Fact]
        public void TheGiantPotionScalesTheAvatarInGiantModeUntilReverted()
        {
            OpenMap();
            Progress.SetSetting(ProgressID.playerInventory, new PlayerInventory { cardPrefabIDs = { 100011 } });
            AvatarButtonManager.UpdateButtonsAvailability();
            // Card 100011 is the Giant Potion. The footstep component is added and updated by hand
            // to check the scale sprite it shows in giant mode, next to the doubled avatar scale.
            UseCard("Giant Potion");
            Until(() => AvatarAnimationAudio.GiantMode);
            AvatarFootstepEffects footsteps = Avatar.gameObject.AddComponent<AvatarFootstepEffects>();
            footsteps.InitializeFootstepEffects(Avatar.gameObject);
            footsteps.UpdateEffect();
            Assert.Equal(new Vector3(2f, 2f, 2f), Avatar.localScale);
            Assert.NotNull(GameObject.Find("ScaleSprite0"));
            Assert.Null(GameObject.Find("ScaleSprite1"));

            MapCamera mapCamera = Camera.main.GetComponent<MapCamera>();
            // A walk in giant mode makes the camera shake and keeps the inventory button off. The
            // revert button ends giant mode, restores a scale of 1 and then disappears.
            Click(NodeNearest(Avatar.position + Vector3.right * 10f).gameObject);
            Until(() => mapCamera.ShakeTimer > 0f);
            Assert.False(GameObject.Find("InventoryButton").GetComponent<Button>().interactable);
            Click("RevertScaleButton");
            Assert.False(AvatarAnimationAudio.GiantMode);
            Assert.Equal(Vector3.one, Avatar.localScale);
            Assert.Null(GameObject.Find("RevertScaleButton"));
        }

        [Fact]
        public void QueuedLevelsAreOfferedNextUntilOneOfThemIsPlayed()
        {
            OpenMap();
            WalkToLevelMenu(NodeNearest(Avatar.position).gameObject);
            Click("LevelChoice1");
            Until(() => !AdventureMap.HasInstance);
            // The queue is filled while the level runs, with one real level and one unknown name.
            // On return, the unknown name is warned about, the queue is emptied and the
            // queued-level flag is set.
            Progress.AddRangeToList(ProgressID.levelQueue, new[] { "Stream 5:Sanat 1", "No:Such level" });
            Until(() =>
            {
                Key(KeyCode.Y);
                return AdventureMap.HasInstance;
            });
            WaitForMap();
            Assert.Contains("[Warning] Queued level No:Such level not found", log.ToString());
            Assert.Empty(Progress.GetSetting(ProgressID.levelQueue, new List<string>()));
            Assert.True(Progress.GetSetting(ProgressID.MapHasQueuedLevel, false));

            WalkToLevelMenu(NodeNearest(Avatar.position).gameObject);
            // Only the queued level is offered, so there is no second choice button. Playing it
            // clears the flag, and it is no longer offered.
            Assert.Equal(new[] { "Stream 5:Sanat 1" }, AdventureState.Instance.GetNextPlayLevels(3).Select(l => l.FullName));
            Assert.Null(GameObject.Find("LevelChoice2"));
            PlayFirstChoice();
            Assert.False(Progress.GetSetting(ProgressID.MapHasQueuedLevel, false));
            Assert.DoesNotContain("Stream 5:Sanat 1", AdventureState.Instance.GetNextPlayLevels(3).Select(l => l.FullName));
        }

        [Fact]
        public void APlayerWalksPlaysOpensARandomNodeTravelsAndFindsTheMapAsItWasOnStartingAgain()
        {
            // This run uses another build: it plays a level, opens random node 4 through the Gate,
            // and travels to the second map. After the restart, the same instance, objects and
            // avatar position return, along with the earlier map history.
            OpenMap(GameID.GL_General_Groups_and_Mobile);
            WalkToLevelMenu(NodeNearest(Avatar.position).gameObject);
            PlayFirstChoice();
            Click("Gate");
            Until(() => AdventureMap.Instance.FindMapObjectByID(4).GetComponent<MapRandomNode>().Activated);
            string first = AdventureState.Instance.CurrentMap;
            Click("PortalB");
            Until(() => AdventureState.Instance.CurrentMap != first);
            WaitForMap();
            string instance = AdventureMap.Instance.SaveName;
            int[] objects = MapObjectIDs();
            Vector3 avatar = Avatar.position;

            StartAgain(GameID.GL_General_Groups_and_Mobile);
            Assert.Equal(instance, AdventureMap.Instance.SaveName);
            Assert.Equal(objects, MapObjectIDs());
            Assert.True(Vector3.Distance(avatar, Avatar.position) < 0.01f);
            Assert.True(AdventureState.Instance.HasEarlierMapHistory);
        }
    }
}
