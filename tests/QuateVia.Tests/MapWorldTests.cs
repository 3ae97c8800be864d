/*
 * Drives adventure map scenes through the game host and checks what a map sets up, saves and does
 * when nodes are activated or levels are completed. OpenMap follows the map screen's startup
 * order: adventure state first, then the scene load, then the map's saved content or a fresh
 * initialization. Frames are stepped between these steps so that scene objects exist before they
 * are used. LevelNodesOn, Spawned and Snapshot read the map back: level nodes by the path that
 * owns them, spawned objects by prefab, and a per-ID text form of every saveable object so that
 * two runs can be compared as a whole. Node activation, level completion and route guidance go
 * through the same singletons the game uses.
 */
using System.Collections.Generic;
using System.Reflection;
using QuateVia.adventuremap;
using QuateVia.adventuremap.serialization;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.sound;
using QuateViaHost;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace QuateVia.Tests
{
    public class MapWorldTests : GameTest
    {
        /// <summary>
        /// Opens a map scene as the map screen does: the adventure state, the map instance, and a new map initialized
        /// unless its saved content loads.
        /// </summary>
        private static AdventureMap OpenMap(string scene)
        {
            AdventureState.LoadState();
            // A null scene skips Init and the history entry, so the map to open comes from the
            // loaded state; this is how a restarted run resumes where it left off.
            if (scene != null)
            {
                AdventureState.Instance.Init();
                AdventureState.Instance.AddMapToHistory(scene);
            }
            SceneManager.LoadSceneAsync(AdventureState.Instance.CurrentMap);
            // One frame lets the scene load before AdventureMap.Instance is read.
            Frames(1);
            AdventureMap map = AdventureMap.Instance;
            // The save name is set before LoadContent so that the load works on this map instance;
            // when LoadContent returns false, the map is initialized as new.
            map.SaveName = AdventureState.Instance.CurrentMapInstance;
            if (!map.LoadContent())
                map.InitializeMap();
            // Two more frames let the new or loaded map objects settle before the tests inspect
            // them.
            Frames(2);
            return map;
        }

        private static List<MapLevelNode> LevelNodesOn(AdventureMap map, int a, int b)
        {
            // Picks star nodes whose owner path is the same object as the path found between a and
            // b, passed in the order given.
            return map.NodeManager.LevelStarNodes.FindAll(n => n.OwnerPath == map.PathManager.GetPathBetween(a, b));
        }

        private static List<DynamicMapObject> Spawned(AdventureMap map, string prefab)
        {
            // The true argument includes inactive children, so hidden spawns are counted too.
            return new List<DynamicMapObject>(map.levelNodesHolder.GetComponentsInChildren<DynamicMapObject>(true)).FindAll(d => d.prefabName == prefab);
        }

        private static Dictionary<int, string> Snapshot(AdventureMap map)
        {
            Dictionary<int, string> state = new Dictionary<int, string>();
            // Objects the map can't find by ID are left out. Each entry is the prefab or object
            // name, the active flag, then every saveable script as type:base64, with null bytes
            // written as empty.
            foreach (SaveableMapObject obj in map.GetComponentsInChildren<SaveableMapObject>(true))
            {
                if (map.FindMapObjectByID(obj.mapObjectID) == null) continue;
                List<SaveableScript> scripts = new List<SaveableScript>();
                obj.GetComponents(scripts);
                state[obj.mapObjectID] = (obj is DynamicMapObject ? ((DynamicMapObject)obj).prefabName : obj.name) + " " + obj.gameObject.activeSelf + " "
                    + string.Join("|", scripts.ConvertAll(s => s.GetType().Name + ":" + System.Convert.ToBase64String(s.SerializeBytes() ?? new byte[0])));
            }
            return state;
        }

        [Fact]
        public void NewMapSetsPortalsSpawnsRandomNodesAndCreatesLevelNodesFromTheStart()
        {
            StartGame(GameID.GL_Kirjain_Aanne);
            AdventureMap map = OpenMap("MapMeadow");

            // In a fresh Meadow map, portal 1 is the start and is hidden, portal 2 is the end,
            // random node 9 starts activated and node 4 doesn't, and the avatar stands at x = -45.
            Assert.Equal(MapPortalNode.PortalType.Start, map.FindMapObjectByID(1).GetComponent<MapPortalNode>().portalType);
            Assert.Equal(MapPortalNode.PortalType.End, map.FindMapObjectByID(2).GetComponent<MapPortalNode>().portalType);
            Assert.False(map.FindMapObjectByID(1).gameObject.activeSelf);
            Assert.InRange(Spawned(map, "Chest").Count, 1, 2);
            Assert.True(map.FindMapObjectByID(9).GetComponent<MapRandomNode>().Activated);
            Assert.False(map.FindMapObjectByID(4).GetComponent<MapRandomNode>().Activated);
            Assert.Equal(new Vector3(-45f, 0f, 0f), AvatarNavigator.Instance.transform.position);

            // Level nodes already exist on the first two paths from the start, but none yet on the
            // path past node 4.
            Assert.Equal(2, LevelNodesOn(map, 1, 3).Count);
            Assert.Equal(2, LevelNodesOn(map, 3, 4).Count);
            Assert.Empty(LevelNodesOn(map, 4, 7));
            // Creating from node 1 again returns 0, and a frame later path 1–3 still holds just
            // two nodes, so existing nodes aren't duplicated.
            Assert.Equal(0, map.PathManager.CreateLevelNodes(1));
            Frames(1);
            Assert.Equal(2, LevelNodesOn(map, 1, 3).Count);
        }

        [Fact]
        public void MapAndAdventureAreRestoredWhenTheGameStartsAgain()
        {
            StartGame(GameID.GL_Kirjain_Aanne);
            AdventureMap map = OpenMap("MapForest");
            // Adding Meadow and stepping back one entry leaves Forest current with Meadow ahead in
            // history; the restored run checks this through HasEarlierMapHistory and
            // TravelMapHistory(1).
            AdventureState.Instance.AddMapToHistory("MapMeadow");
            AdventureState.Instance.TravelMapHistory(-1);
            MapNodeManager.NodeActivated(map.FindMapObjectByID(7).GetComponent<SaveableMapObject>());
            Frames(2);
            Assert.Equal(2, LevelNodesOn(map, 7, 8).Count);
            // The snapshot is taken before saving, so any change that the save and reload make to
            // a saveable object shows up as an inequality later.
            Dictionary<int, string> before = Snapshot(map);
            AdventureState.Instance.SaveState();
            map.SaveContent();
            Frames(1);
            // Quitting, resetting the host, pointing it at the same data folder and registering
            // scenes again gives a second run that starts from what the first one wrote.
            Host.Quit();

            Host.Reset();
            Host.PersistentDataPath = dataFolder;
            Scenes.Register();
            StartGame(GameID.GL_Kirjain_Aanne);
            map = OpenMap(null);

            Assert.Equal("MapForest#1", map.SaveName);
            Assert.False(AdventureState.Instance.HasEarlierMapHistory);
            Assert.True(AdventureState.Instance.TravelMapHistory(1));
            Assert.Equal(before, Snapshot(map));
            Assert.Equal(2, LevelNodesOn(map, 7, 8).Count);
            // The loaded path already has its nodes, so creating from node 7 again returns 0.
            Assert.Equal(0, map.PathManager.CreateLevelNodes(7));

            // A shop's saved nav-mesh space, loaded after its Awake made one, stays one; saved off, it leaves with the shop.
            FieldInfo handlersField = typeof(MapPathManager).GetField("OnNavMeshCollectSurfaces", BindingFlags.NonPublic | BindingFlags.Static);
            // Counts the handlers on the private static event through reflection; a null field
            // counts as none.
            System.Func<int> handlers = () => handlersField.GetValue(null) == null ? 0 : ((System.Delegate)handlersField.GetValue(null)).GetInvocationList().Length;
            GameObject shop = DynamicMapObject.InstantiatePrefab(map.randomSpawnables.spawnLists.Find(l => l.spawnType == MapRandomNode.RandomNodeSpawnType.Shop).spawnables[0], map);
            NavMeshSpace space = shop.GetComponent<NavMeshSpace>();
            // The count with the shop in place is the baseline: round-tripping the shop's own
            // bytes must keep both it and the shop's single child.
            int withShop = handlers();
            space.DeserializeBytes(space.SerializeBytes());
            Assert.Equal(1, shop.transform.childCount);
            Assert.Equal(withShop, handlers());
            space.DeserializeBytes(new byte[] { 0, 0 });
            Object.Destroy(shop);
            Frames(1);
            Assert.Equal(withShop - 1, handlers());
        }

        [Fact]
        public void ActivatedNodesRevealWhatTheySpawnedAndCompletedLevelsOpenThePath()
        {
            StartGame(GameID.GL_Kirjain_Aanne_at_home);
            // This game ID opens straight into the map, so the test waits up to 300 frames for the
            // avatar and then 60 more instead of calling OpenMap.
            for (int i = 0; i < 300 && !AvatarNavigator.HasInstance; i++)
                Frames(1);
            Frames(60);
            AdventureMap map = AdventureMap.Instance;
            MapRandomNode meadow = map.FindMapObjectByID(7).GetComponent<MapRandomNode>();
            // Activation marks node 7 and hides it at once; its level nodes on path 7–8 appear two
            // frames later.
            MapNodeManager.NodeActivated(meadow.GetComponent<SaveableMapObject>());
            Assert.True(meadow.Activated);
            Assert.False(meadow.gameObject.activeSelf);
            Frames(2);
            Assert.Equal(2, LevelNodesOn(map, 7, 8).Count);

            GameObject fluff = DynamicMapObject.InstantiatePrefab(map.randomSpawnables.fluffSpawnerPrefab, map);
            int fluffID = fluff.GetComponent<IdentifiableMapObject>().mapObjectID;
            Frames(2);
            // After two frames the fluff spawner is gone from ID lookup, while the FluffPuff clone
            // it made is in the scene.
            Assert.Null(map.FindMapObjectByID(fluffID));
            Assert.NotNull(GameObject.Find("FluffPuff(Clone)"));

            GameObject chest = DynamicMapObject.InstantiatePrefab(map.randomSpawnables.spawnLists.Find(l => l.spawnType == MapRandomNode.RandomNodeSpawnType.Chest).spawnables[0], map);
            int coins = PlayerHandler.CurrentPlayer.progress.CoinCount;
            MapNodeManager.NodeActivated(chest.GetComponent<SaveableMapObject>());
            Assert.Equal(coins + 10, PlayerHandler.CurrentPlayer.progress.CoinCount);
            PlayingSound drop = SoundEngine.Instance.Play3D(AudioClip.Create("drop", 100, 1, 1000, false), chest);
            // Play3D makes the sound fully spatial at the chest's position; a plain Play ten
            // frames later is fully 2D.
            Assert.Equal(1f, drop.source.spatialBlend);
            Assert.Equal(chest.transform.position, drop.source.transform.position);
            Frames(10);
            Assert.Equal(0f, SoundEngine.Instance.Play(AudioClip.Create("click", 100, 1, 1000, false)).source.spatialBlend);
            GameObject dummy = DynamicMapObject.InstantiatePrefab(map.randomSpawnables.spawnLists.Find(l => l.spawnType == MapRandomNode.RandomNodeSpawnType.StickerBook).spawnables[0], map);
            MapNodeManager.NodeActivated(dummy.GetComponent<SaveableMapObject>());
            Frames(1);
            // Unity's overloaded == reports a destroyed object as null, so this checks that
            // activation destroyed the sticker book object.
            Assert.True(dummy == null);

            // Of the two nodes on path 3–4, the one right of x = -15 is where the level is started
            // from.
            MapLevelNode levelNode = LevelNodesOn(map, 3, 4).Find(n => n.transform.position.x > -15f);
            GameLevel level = GameLevels.Instance.GetLevel("Stream 0:Kirjaimet 1");
            AdventureState.Instance.WillStartLevel(level, levelNode);
            Transform nodeTransform;
            // HandleLevelPlayed returns true and the started node's transform, drops that node
            // from ID lookup and activates node 4; the node object itself is gone within 60
            // frames.
            Assert.True(AdventureState.Instance.HandleLevelPlayed(new LastFinishedLevelInfo(level, true, 0, SceneName.AdventureMap), map, out nodeTransform));
            Assert.Equal(levelNode.transform, nodeTransform);
            Assert.Null(map.FindMapObjectByID(levelNode.GetComponent<IdentifiableMapObject>().mapObjectID));
            Assert.True(map.FindMapObjectByID(4).GetComponent<MapRandomNode>().Activated);
            Frames(60);
            Assert.True(levelNode == null);

            GameObject spawnedLevel = DynamicMapObject.InstantiatePrefab(map.levelNodePrefab, map);
            // The level node is marked as spawned by node 5, and completing its level creates two
            // level nodes on path 5–2.
            spawnedLevel.GetComponent<SpawnableNode>().SpawnerObjectID = 5;
            AdventureState.Instance.WillStartLevel(level, spawnedLevel.GetComponent<MapLevelNode>());
            AdventureState.Instance.HandleLevelPlayed(new LastFinishedLevelInfo(level, true, 0, SceneName.AdventureMap), map, out nodeTransform);
            Frames(2);
            Assert.Equal(2, LevelNodesOn(map, 5, 2).Count);
            // Without a new WillStartLevel call, handling the same result again returns false.
            Assert.False(AdventureState.Instance.HandleLevelPlayed(new LastFinishedLevelInfo(level, true, 0, SceneName.AdventureMap), map, out nodeTransform));
        }

        [Fact]
        public void RouteRunsFromStartToEndPortalWithArrowsNearTheAvatar()
        {
            StartGame(GameID.GL_Kirjain_Aanne);
            AdventureMap map = OpenMap("MapMeadow");
            List<MapPath> route = MapGuidanceSystem.Instance.MainRoutePaths;
            // The main route runs from portal 1 to portal 2; route[3] is path 5–7, whose line
            // points run from smaller to larger x.
            Assert.Equal(new[] { "1-3", "3-4", "4-7", "5-7", "5-2" }, route.ConvertAll(p => p.fromID + "-" + p.toID));
            Vector3[] line = new Vector3[route[3].pathLineRenderer.positionCount];
            route[3].pathLineRenderer.GetPositions(line);
            Assert.True(line[0].x < line[line.Length - 1].x);

            // Even points lie between the sampled lengths that hold their share of the path.
            float[] lengths = null;
            float realT;
            // The first call, with a total length of 0, fills the cumulative sample lengths; the
            // last entry is the whole path length.
            route[0].ComputePathPointEvenly(0f, ref lengths, 0f, out realT);
            float length = lengths[lengths.Length - 1];
            for (int k = 1; k < 100; k++)
            {
                // below is the last sample index whose cumulative length is at most k% of the
                // total, and realT times the sample count must lie in [below, below+1]. For
                // example, with 20 samples and sample 9 the last one at or below half the length,
                // k = 50 needs realT between 0.45 and 0.5.
                int below = System.Array.FindLastIndex(lengths, l => l <= k / 100f * length);
                route[0].ComputePathPointEvenly(k / 100f, ref lengths, length, out realT);
                Assert.InRange(realT * lengths.Length, below, below + 1);
            }

            // A path manager without the nav-path holder starts all the same.
            new GameObject("BareMap", typeof(MapPathManager));
            // One frame runs the bare manager's startup, which must log no NullReferenceException.
            Frames(1);
            Assert.DoesNotContain("NullReferenceException", log.ToString());

            // After 400 frames the guidance system has five arrow sprites, some shown and some
            // hidden.
            Frames(400);
            SpriteRenderer[] arrows = MapGuidanceSystem.Instance.GetComponentsInChildren<SpriteRenderer>(true);
            Assert.Equal(5, arrows.Length);
            Assert.Contains(arrows, a => a.enabled);
            Assert.Contains(arrows, a => !a.enabled);

            // With the arrows setting turned off, the next map opened has its guidance object
            // inactive.
            PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.showAdventureMapGuideArrowsSetting, false);
            map = OpenMap("MapForest");
            Assert.False(MapGuidanceSystem.Instance.gameObject.activeSelf);
        }
    }
}
