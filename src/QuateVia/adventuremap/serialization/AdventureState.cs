using System.Collections.Generic;
using System.IO;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.levelselector;
using QuateVia.player;
using UnityEngine;

namespace QuateVia.adventuremap.serialization
{
    /// <summary>
    /// The player's adventure: the history of maps visited (each visit a map instance with its own save), the coins
    /// last shown, the quests, the level nodes waiting to be created, the next levels to play and the level started
    /// from the map. Kept in the player's progress.
    /// </summary>
    public class AdventureState
    {
        /// <summary>
        /// Written first. Deserialize skips it, so the field order in SaveState and Deserialize is
        /// the whole format.
        /// </summary>
        private const byte SAVE_VERSION = 1;

        public static AdventureState Instance { get; private set; }

        public QuestState QuestState { get; private set; }

        public int LastCoinCount { get; set; }

        /// <summary>
        /// mapHistory and mapInstanceHistory are parallel: the same index gives a map name and its
        /// instance name. historyIndex -1 means no map yet.
        /// </summary>
        private List<string> mapHistory = new List<string>();
        private List<string> mapInstanceHistory = new List<string>();
        private int historyIndex = -1;
        /// <summary>
        /// Makes instance names unique across visits. With the counter at 4, visiting "A" gives
        /// "A#5". Init leaves it unchanged, so old instance names are never reused.
        /// </summary>
        private int mapInstanceCounter;
        private List<GameLevel> nextPlayLevels;
        /// <summary>
        /// Node IDs whose onward paths still need level nodes. QueueLevelCreation keeps it free of
        /// duplicates.
        /// </summary>
        private readonly List<int> queuedLevelCreation = new List<int>();
        /// <summary>
        /// 0 means no level was started from the map.
        /// </summary>
        private int startedLevelNodeID;

        public string CurrentMap
        {
            get { return historyIndex >= 0 ? mapHistory[historyIndex] : null; }
        }

        public string CurrentMapInstance
        {
            get { return historyIndex >= 0 ? mapInstanceHistory[historyIndex] : null; }
        }

        public bool HasEarlierMapHistory
        {
            get { return historyIndex > 0; }
        }

        public static void LoadState()
        {
            // Instance and its QuestState must be set before QuestState.LoadState, because
            // Quest.Deserialize finds quest assets through AdventureState.Instance.QuestState.
            Instance = new AdventureState();
            Instance.LastCoinCount = PlayerHandler.CurrentPlayer.progress.CoinCount;
            Instance.QuestState = new QuestState();
            byte[] data = PlayerHandler.CurrentPlayer.progress.GetSetting<byte[]>(ProgressID.AdventureMapState, null);
            if (data != null)
                Instance.Deserialize(new BinaryReader(new MemoryStream(data)));
            Instance.QuestState.LoadState();
        }

        public void SaveState()
        {
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(SAVE_VERSION);
            MapSerialization.WriteStringList(writer, mapHistory);
            MapSerialization.WriteStringList(writer, mapInstanceHistory);
            writer.Write(historyIndex);
            writer.Write(mapInstanceCounter);
            writer.Write(LastCoinCount);
            writer.Write(startedLevelNodeID);
            MapSerialization.WriteIntList(writer, queuedLevelCreation);
            List<string> levels = null;
            if (nextPlayLevels != null)
                levels = nextPlayLevels.ConvertAll(l => l.FullName + "|" + l.settings.moduleSettings.gameModule);
            MapSerialization.WriteStringList(writer, levels);
            writer.Flush();
            PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.AdventureMapState, stream.ToArray(), DataChangeImportance.DoesNotTriggerSaveToServer);
            QuestState.SaveState();
        }

        private void Deserialize(BinaryReader reader)
        {
            reader.ReadByte();
            mapHistory = MapSerialization.ReadStringList(reader);
            mapInstanceHistory = MapSerialization.ReadStringList(reader);
            historyIndex = reader.ReadInt32();
            mapInstanceCounter = reader.ReadInt32();
            LastCoinCount = reader.ReadInt32();
            startedLevelNodeID = reader.ReadInt32();
            // AddRange because the list is readonly. A null saved list throws here.
            queuedLevelCreation.AddRange(MapSerialization.ReadIntList(reader));
            List<string> levels = MapSerialization.ReadStringList(reader);
            // With no saved list, nextPlayLevels stays null and GetNextPlayLevels chooses anew.
            if (levels == null)
                return;
            nextPlayLevels = new List<GameLevel>();
            foreach (string entry in levels)
            {
                string[] parts = entry.Split('|');
                GameLevel level = GameLevels.Instance.GetLevel(parts[0]);
                // Levels no longer known are dropped silently.
                if (level == null)
                    continue;
                // Works on a copy, so setting the module below leaves the level that GameLevels
                // holds unchanged.
                level = level.DeepCopy();
                level.settings.moduleSettings.gameModule = (GameModule)System.Enum.Parse(typeof(GameModule), parts[1]);
                nextPlayLevels.Add(level);
            }
        }

        /// <summary>
        /// Forgets the adventure and every map saved in it.
        /// </summary>
        public void DeleteState()
        {
            PlayerProgress progress = PlayerHandler.CurrentPlayer.progress;
            progress.RemoveSetting(ProgressID.AdventureMapState);
            progress.RemoveSetting(ProgressID.AdventureMapContents);
            progress.RemoveSetting(ProgressID.AdventureQuestState);
            QuestState = new QuestState();
            // Init keeps mapInstanceCounter and LastCoinCount.
            Init();
        }

        /// <summary>
        /// Starts the adventure afresh: no map history, no levels waiting.
        /// </summary>
        public void Init()
        {
            mapHistory.Clear();
            mapInstanceHistory.Clear();
            historyIndex = -1;
            nextPlayLevels = null;
            queuedLevelCreation.Clear();
            startedLevelNodeID = 0;
        }

        /// <summary>
        /// Visits a map anew: the maps ahead in the history are dropped and the map gets a new instance.
        /// </summary>
        public void AddMapToHistory(string mapName)
        {
            // Example: history [A, B, C] at index 0. B and C are dropped, D is appended at index
            // 1.
            int next = historyIndex + 1;
            if (next < mapHistory.Count)
            {
                mapHistory.RemoveRange(next, mapHistory.Count - next);
                mapInstanceHistory.RemoveRange(next, mapInstanceHistory.Count - next);
            }
            mapHistory.Add(mapName);
            mapInstanceHistory.Add(mapName + "#" + (++mapInstanceCounter));
            historyIndex = next;
        }

        /// <summary>
        /// Moves back (-1) or forward (1) in the map history; false when there is no map there.
        /// </summary>
        public bool TravelMapHistory(int step)
        {
            // Out of range leaves historyIndex unchanged.
            int index = historyIndex + step;
            if (index < 0 || index >= mapHistory.Count)
                return false;
            historyIndex = index;
            return true;
        }

        public void QueueLevelCreation(IdentifiableMapObject node)
        {
            if (!queuedLevelCreation.Contains(node.mapObjectID))
                queuedLevelCreation.Add(node.mapObjectID);
        }

        /// <summary>
        /// Creates the level nodes on the paths leading on from the queued nodes, and rebuilds the nav mesh.
        /// </summary>
        public void HandleQueuedLevelCreation()
        {
            // With no map loaded the queue is kept for later.
            if (queuedLevelCreation.Count == 0 || !AdventureMap.HasInstance)
                return;
            int paths = 0;
            foreach (int nodeID in queuedLevelCreation)
                paths += AdventureMap.Instance.PathManager.CreateLevelNodes(nodeID);
            queuedLevelCreation.Clear();
            // The nav mesh is baked only when some path got new nodes.
            if (paths > 0)
                AdventureMap.Instance.PathManager.BakeNavMesh();
        }

        public void RecreateNextPlayLevels()
        {
            nextPlayLevels = GameSettings.levelSelection.levelChooser.FindNextPlayLevels(MapLevelNode.LEVEL_CHOICES_TO_REQUEST, new GenericModuleChooser(), null);
        }

        /// <summary>
        /// The levels the player is offered next, from the build's level chooser; they stay the same until one is played.
        /// </summary>
        public List<GameLevel> GetNextPlayLevels(int count)
        {
            if (nextPlayLevels == null || nextPlayLevels.Count == 0)
                RecreateNextPlayLevels();
            // At most count levels; GetRange returns a new list. Null when the chooser returned
            // null.
            return nextPlayLevels == null ? null : nextPlayLevels.GetRange(0, Mathf.Min(count, nextPlayLevels.Count));
        }

        public void SetNextPlayLevels(List<GameLevel> levels)
        {
            nextPlayLevels = levels;
        }

        public void WillStartLevel(GameLevel level, MapLevelNode levelNode)
        {
            startedLevelNodeID = levelNode.GetComponent<IdentifiableMapObject>().mapObjectID;
        }

        /// <summary>
        /// Takes the outcome of the level started from the map (the next levels are chosen anew when it was one of them,
        /// not when levels were queued since): a passed level completes its node, which unblocks its path (a level a
        /// random node spawned opens the paths on from that node), and the random nodes near it activate. True when a
        /// level was played (the coins may have changed).
        /// </summary>
        public bool HandleLevelPlayed(LastFinishedLevelInfo info, AdventureMap map, out Transform levelNodeTransform)
        {
            levelNodeTransform = null;
            // startedLevelNodeID is cleared on first use, so the same result is handled at most
            // once.
            if (info == null || startedLevelNodeID == 0)
                return false;
            IdentifiableMapObject node = map.FindMapObjectByID(startedLevelNodeID);
            startedLevelNodeID = 0;
            // A null list or a played level from the list means the offer was used, so new levels
            // are chosen next time.
            if (nextPlayLevels == null || nextPlayLevels.Exists(l => l.FullName == info.level.FullName))
            {
                nextPlayLevels = null;
                PlayerHandler.CurrentPlayer.progress.RemoveSetting(ProgressID.MapHasQueuedLevel);
            }
            if (node == null)
                return true;
            levelNodeTransform = node.transform;
            MapLevelNode levelNode = node.GetComponent<MapLevelNode>();
            if (!info.passed || levelNode == null)
                return true;

            Debug.Log("Level node " + node.mapObjectID + " completed");
            levelNode.OnLevelComplete();
            map.DeleteMapObject(node.mapObjectID);
            // Unblocking waits for the level effect plus 0.6 s.
            EventScheduler.Instance.ScheduleEvent(levelNode.UnblockPath, MapLevelNode.LEVEL_EFFECT_DELAY + 0.6f);
            SpawnableNode spawned = node.GetComponent<SpawnableNode>();
            IdentifiableMapObject spawner = spawned != null ? map.FindMapObjectByID(spawned.SpawnerObjectID) : null;
            // A node spawned by another node opens the paths on from its spawner.
            if (spawner != null)
                QueueLevelCreation(spawner);

            List<MapRandomNode> randomNodes = map.NodeManager.FindRandomNodes(true);
            if (randomNodes != null)
            {
                foreach (MapRandomNode randomNode in randomNodes)
                {
                    if (Vector3.Distance(randomNode.transform.position, node.transform.position) <= randomNode.autoActivationDistance)
                        MapNodeManager.NodeActivated(randomNode.GetComponent<SaveableMapObject>());
                }
            }
            // Baked once after all node changes.
            map.PathManager.BakeNavMesh();
            return true;
        }
    }
}
