/*
 * Keeps adventure-map quest progress for each map instance, records when each quest was completed,
 * and saves both as a versioned binary blob in the current player's progress. QueryQuestAvailable
 * walks the map's path graph from a trigger node to find unused key nodes and a single reachable
 * gate, then filters quest assets against what it found. It leaves the surviving candidates in a
 * shared list, and BeginQuest must read that list right after the query. BeginQuest turns the top
 * candidate into a Quest stored for the current map, and GetNextKey, EndQuest and
 * CheckForBrokenQuests then act on that quest through the ActiveQuest property. Phase changes on a
 * Quest are passed as events to the QuestObject components it spawned.
 */
using UnityEngine;
using Random = System.Random;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using QuateVia.player;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using QuateVia;

namespace QuateVia.adventuremap.serialization
{
  public class QuestState
  {
    /// <summary>
    /// Values are written as a single byte when saved, so their numbers are part of the save
    /// format: None 0, ReadyToStart 1, InProgress 2, ReadyToTurnIn 3, Completed 4 and
    /// NeedToOpenLock 5, even though NeedToOpenLock is listed before Completed.
    /// </summary>
    public enum QuestPhase : byte
    {
        None,
        ReadyToStart,
        InProgress,
        ReadyToTurnIn,
        NeedToOpenLock = 5,
        Completed = 4,
    }

    /// <summary>
    /// Written as the first byte of the saved blob. LoadState reads the region counter only when
    /// the stored version is 2 or higher, and it warns on any version newer than this one.
    /// </summary>
    private const byte BIN_VERSION = 2;

    /// <summary>
    /// Holds the active quest for each map instance name; CurrentMapQuests creates entries on
    /// demand.
    /// </summary>
    private Dictionary<string, QuestMapState> mapQuests;
    /// <summary>
    /// Maps a quest ID to the UTC tick count of its completion. HaveCompletedQuest checks only
    /// whether the key is present, and a quest listed here is filtered out by QueryQuestAvailable.
    /// </summary>
    private Dictionary<string, long> completedQuestTimes;
    // This is used to decide on whether to generate quests in individual map regions
    private int questRegionCounter;

    /// <summary>
    /// Per-map wrapper holding at most one active quest; it is serialized as a presence flag
    /// followed by the quest when there is one.
    /// </summary>
    public class QuestMapState
    {
        public Quest activeQuest;

        public QuestMapState()
        {
            activeQuest = null;
        }

        internal void Serialize(BinaryWriter writer)
        {
            // The flag tells Deserialize whether quest data follows; without it an empty slot
            // could not be told apart from the start of a quest record.
            writer.Write(activeQuest != null);
            if (activeQuest != null)
            {
                activeQuest.Serialize(writer);
            }
        }

        internal void Deserialize(BinaryReader reader, int version)
        {
            // When the flag is false, activeQuest keeps whatever it already held; LoadState always
            // deserializes into a fresh instance, so that value is null.
            var hasQuest = reader.ReadBoolean();
            if (hasQuest)
            {
                activeQuest = new Quest();
                activeQuest.Deserialize(reader, version);
            }
        }
    }

    /// <summary>
    /// Runtime record of one quest: the asset it came from, the IDs of the map objects it spawned
    /// and the path node each stands on, key progress, and where keys and the end gate sit.
    /// </summary>
    public class Quest
    {
        public QuestAsset asset;
        /// <summary>
        /// GetPathNodeID reads questObjectIDs and pathNodeIDs as parallel lists: the entry at index
        /// i of pathNodeIDs is the path node of the object at index i of questObjectIDs.
        /// </summary>
        public List<int> questObjectIDs = new List<int>();
        public List<int> pathNodeIDs = new List<int>();
        public Dictionary<string, bool> keyStates = new Dictionary<string, bool>();

        private QuestPhase _currentPhase;
        public int questBeginNodeID;
        public int introObjectID;
        public List<string> spawnedKeys = new List<string>();
        /// <summary>
        /// Holds one flag for each entry of keyLocations, in the same order; true marks a location
        /// that will hand out a key. BeginQuest builds this list.
        /// </summary>
        public List<bool> keySpawnQueue;
        public int endGateNodeID;
        /// <summary>
        /// Map object IDs of the key trigger nodes found when the quest began.
        /// </summary>
        public List<int> keyLocations = new List<int>();

        public Quest()
        {
        }

        /// <summary>
        /// Setting a different value runs HandleQuestPhaseChanged after the field is updated, so
        /// listeners see the new phase; setting the same value raises nothing. Deserialize writes
        /// the field directly so that loading raises no events.
        /// </summary>
        public QuestPhase CurrentPhase
        {
            get { return _currentPhase; }
            set
            {
                var changed = (_currentPhase != value);
                _currentPhase = value;
                if (changed) HandleQuestPhaseChanged();
            }
        }

        public bool IsKeyCompleted(string keyID)
        {
            bool isKeyCompleted = false;
            // TryGetValue leaves false for keys that have no entry, so unknown or untouched keys
            // count as not completed.
            keyStates.TryGetValue(keyID, out isKeyCompleted);

            return isKeyCompleted;
        }

        /// <summary>
        /// Checks against the asset's key list rather than keyStates, so entries for keys the asset
        /// does not list are ignored. An asset with no keys counts as complete.
        /// </summary>
        public bool AreAllKeysCompleted()
        {
            foreach (var keyInfo in asset.questKeys)
            {
                if (!IsKeyCompleted(keyInfo.keyID))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// HandleQuestPhaseChanged maps no phase to this event, so it fires only when called
        /// directly.
        /// </summary>
        public void NotifyKeyCollected()
        {
            NotifyQuestObjects((q) => q.onKeyCollected.Invoke());
        }

        public void NotifyAllKeysCollected()
        {
            NotifyQuestObjects((q) => q.onAllKeysCollected.Invoke());
        }

        public void NotifyNeedToVisitLock()
        {
            NotifyQuestObjects((q) => q.onNeedToOpenLock.Invoke());
        }

        public void NotifyQuestCompleted()
        {
            NotifyQuestObjects((q) => q.onQuestCompleted.Invoke());
        }

        private void HandleQuestPhaseChanged()
        {
            // Without a loaded map there are no quest objects to look up, so phase changes made at
            // such a time raise nothing.
            if (!AdventureMap.HasInstance) return;
            
            // Only three phases raise events; None, ReadyToStart and InProgress fall through to
            // the default case and stay silent.
            switch (_currentPhase)
            {
                case QuestPhase.ReadyToTurnIn:
                    NotifyAllKeysCollected();
                    break;
                case QuestPhase.NeedToOpenLock:
                    NotifyNeedToVisitLock();
                    break;
                case QuestPhase.Completed:
                    NotifyQuestCompleted();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Resolves each stored object ID through the map at call time and skips IDs that no longer
        /// resolve or objects without a QuestObject, so destroyed quest objects are ignored.
        /// </summary>
        private void NotifyQuestObjects(Action<QuestObject> action)
        {
            if (!AdventureMap.HasInstance || action == null) return;

            foreach (var objId in questObjectIDs)
            {
                var mapObject = AdventureMap.Instance.FindMapObjectByID(objId);
                if (mapObject != null)
                {
                    var questObject = mapObject.GetComponent<QuestObject>();
                    if (questObject != null) action(questObject);
                }
            }
        }

        internal QuestKeyInfo GetQuestKeyInfo(string keyID)
        {
            if (asset != null)
            {
                return asset.GetQuestKeyInfo(keyID);
            }

            return null;
        }

        /// <summary>
        /// Relies on questObjectIDs and pathNodeIDs lining up by index, and returns 0 for an object
        /// this quest did not record. Example: questObjectIDs [40, 41] and pathNodeIDs [7, 9] give
        /// 9 for 41 and 0 for 42.
        /// </summary>
        public int GetPathNodeID(int questObjectID)
        {
            var index = questObjectIDs.IndexOf(questObjectID);
            if (index >= 0)
            {
                return pathNodeIDs[index];
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Field order here must match Deserialize exactly, because the stream has no field tags.
        /// The asset must be set, since its questId is written first.
        /// </summary>
        public void Serialize(BinaryWriter writer)
        {
            writer.Write(asset.questId);
            writer.Write((byte)CurrentPhase);
            writer.Write(questBeginNodeID);
            writer.Write(introObjectID);
            MapSerialization.WriteIntList(writer, questObjectIDs);
            MapSerialization.WriteIntList(writer, pathNodeIDs);
            // The count is stored as a ushort, matching ReadUInt16 in Deserialize.
            writer.Write((ushort)keyStates.Count);
            if (keyStates.Count > 0)
            {
                foreach (var keyStatePair in keyStates)
                {
                    writer.Write(keyStatePair.Key);
                    writer.Write(keyStatePair.Value);
                }
            }
            MapSerialization.WriteStringList(writer, spawnedKeys);
            MapSerialization.WriteBoolList(writer, keySpawnQueue);
            writer.Write(endGateNodeID);
            MapSerialization.WriteIntList(writer, keyLocations);
        }

        /// <summary>
        /// The asset is resolved through the global AdventureState's QuestState, so that object and
        /// its questAssets must exist before loading. A missing asset is logged and left null, and
        /// reading continues so the stream stays in step.
        /// </summary>
        public void Deserialize(BinaryReader reader, int version)
        {
            var questID = reader.ReadString();
            asset = AdventureState.Instance.QuestState.questAssets.GetQuestAsset(questID);
            if (asset == null)
            {
                Debug.LogError("Didn't find quest asset with ID " + questID);
            }

            // Assigned to the backing field instead of CurrentPhase, so loading a saved quest
            // fires no phase notifications.
            _currentPhase = (QuestPhase)reader.ReadByte();
            questBeginNodeID = reader.ReadInt32();
            introObjectID = reader.ReadInt32();
            questObjectIDs = MapSerialization.ReadIntList(reader);
            pathNodeIDs = MapSerialization.ReadIntList(reader);
            // keyStates is cleared and refilled in place; when a key appears twice in the stream,
            // the last value read is kept.
            keyStates.Clear();
            var keyStatesCount = reader.ReadUInt16();
            for (var keyStateIndex = 0; keyStateIndex < keyStatesCount; keyStateIndex++)
            {
                var keyID = reader.ReadString();
                var value = reader.ReadBoolean();
                keyStates[keyID] = value;
            }
            spawnedKeys = MapSerialization.ReadStringList(reader);
            keySpawnQueue = MapSerialization.ReadBoolList(reader);
            endGateNodeID = reader.ReadInt32();
            keyLocations = MapSerialization.ReadIntList(reader);
        }

        /// <summary>
        /// The intro is spawned like any other quest object, so it also goes into questObjectIDs;
        /// its map ID is kept separately in introObjectID.
        /// </summary>
        public GameObject SpawnIntro(Transform spawner, AdventureMap map)
        {
            var spawned = SpawnQuestObject(asset.questIntroPrefab, spawner, map);
            introObjectID = spawned.GetComponent<IdentifiableMapObject>().mapObjectID;

            return spawned;
        }

        public GameObject SpawnQuestObject(GameObject prefab, Transform spawner, AdventureMap map)
        {
            var spawnPos = spawner.position;
            RaycastHit hit;
            // Casts straight down from 5 units above the spawner for up to 50 units and hits only
            // the Terrain layer, so it finds ground between 5 above and 45 below the spawner. On a
            // miss the spawner's own position is used and no offset is applied.
            if (Physics.Raycast(spawnPos + new Vector3(0, 5, 0), Vector3.down, out hit, 50, 1 << LayerMask.NameToLayer("Terrain")))
            {
                spawnPos = hit.point;
                var offsetComponent = prefab.GetComponent<PlaceOnTerrain>();
                if (offsetComponent != null)
                {
                    spawnPos += offsetComponent.offset;
                }
            }

            var spawned = DynamicMapObject.InstantiatePrefab(prefab, map);

            // The object is parented without keeping its world position, and then its world
            // position is assigned, so it ends up at spawnPos whatever the holder's transform is.
            spawned.transform.SetParent(map.levelNodesHolder.transform, false);
            spawned.transform.position = spawnPos;

            var questObject = spawned.GetComponent<QuestObject>();
            if (questObject == null)
            {
                Debug.LogError("Quest object '" + prefab + "' needs to have QuestObject-script!", prefab);
            }
            else
            {
                questObject.QuestID = asset.questId;
                // The spawner's own map ID is stored as the object's path node; EndQuest and
                // CheckForBrokenQuests later rebuild level nodes on these IDs.
                var pathNodeID = spawner.GetComponent<IdentifiableMapObject>().mapObjectID;
                questObject.QuestPathNodeID = pathNodeID;
                pathNodeIDs.Add(pathNodeID);
            }

            var spawnedID = spawned.GetComponent<IdentifiableMapObject>().mapObjectID;
            questObjectIDs.Add(spawnedID);

            return spawned;
        }
    }


    /// <summary>
    /// Taken from the level selector if one exists at construction; while it stays null,
    /// QueryQuestAvailable always returns false.
    /// </summary>
    public QuestAssets questAssets;
    public QuestState()
    {
      if (AdventureMapLevelSelector.HasInstance)
      {
        questAssets = AdventureMapLevelSelector.Instance.questAssets;
      }

      if (questAssets == null)
      {
        Debug.LogError("Didn't find quest assets!");
      }
      mapQuests = new Dictionary<string, QuestMapState>();
      completedQuestTimes = new Dictionary<string, long>();
    }

    public QuestMapState CurrentMapQuests
    {
      get
      {
        // With no current map instance, a new QuestMapState is returned without being stored, so
        // anything written to it is lost.
        if (String.IsNullOrEmpty(AdventureState.Instance.CurrentMapInstance))
        {
          Debug.LogError("No current map instance, quests will not work properly!");
          return new QuestMapState();
        }
        QuestMapState currentMapQuests = null;
        // The first access for a map instance creates and stores an empty entry, so merely reading
        // quest state adds that map to what SaveState writes.
        if (!mapQuests.TryGetValue(AdventureState.Instance.CurrentMapInstance, out currentMapQuests))
        {
          currentMapQuests = new QuestMapState();
          mapQuests[AdventureState.Instance.CurrentMapInstance] = currentMapQuests;
        }

        return currentMapQuests;
      }
    }



    public Quest ActiveQuest
    {
      get
      {
        // Checks both the map and the map instance name before touching CurrentMapQuests, so this
        // returns null instead of logging the error that CurrentMapQuests would log.
        if (!AdventureMap.HasInstance || String.IsNullOrEmpty(AdventureState.Instance.CurrentMapInstance))
        {
          return null;
        }

        return CurrentMapQuests.activeQuest;
      }
    }

    public bool HasActiveQuest
    {
      get
      {
        return ActiveQuest != null;
      }
    }

    /// <summary>
    /// Scratch results that QueryQuestAvailable fills during BeginQuest: the key node IDs and gate
    /// IDs found by the traces. freeGatesList is a list copy of freeGates so BeginQuest can take
    /// its first element.
    /// </summary>
    private HashSet<int> freeKeys = new HashSet<int>();
    private List<int> freeGatesList;
    private HashSet<int> freeGates = new HashSet<int>();

    /// <summary>
    /// Reused buffers for path tracing, cleared at the start and end of each query. checkedPaths is
    /// shared by every recursive trace call, so each path is walked once.
    /// </summary>
    private List<MapPath> nodePaths = new List<MapPath>();
    private HashSet<MapPath> checkedPaths = new HashSet<MapPath>();

    /// <summary>
    /// With willCreateQuest false, it only reports whether a quest could start here. With true, it
    /// also advances the region counter, fills availableKeys and availableGates, and requires
    /// exactly one end gate. In both cases it leaves the filtered candidates in potentialQuests.
    /// </summary>
    public bool QueryQuestAvailable(QuestTrigger trigger, bool willCreateQuest = false, HashSet<int> availableKeys = null, HashSet<int> availableGates = null)
    {
      if (!QuateVia.game.GameSettings.adventureMapSettings.EnableQuests)
      {
        return false;
      }

      // When no player is loaded, the played-levels requirement is skipped.
      if (QuateVia.player.PlayerHandler.CurrentPlayer != null)
      {
        var reqPlayedLevels = QuateVia.game.GameSettings.adventureMapSettings.RequireLevelsPlayedBeforeQuests;
        if (reqPlayedLevels > 0 && QuateVia.player.PlayerHandler.CurrentPlayer.playedLevels.GetTimesPassed() < reqPlayedLevels)
        {
          return false;
        }
      }

      // The counter is tested at its value before any increment, and only creation attempts
      // advance it. Example with QuestSpawnInterval 3: attempts that see 0, 3 or 6 pass, and those
      // that see 1, 2, 4 or 5 return false.
      var regionCounter = questRegionCounter;
      if (willCreateQuest)
      {
        questRegionCounter++;
      }
      if ((regionCounter % QuateVia.game.GameSettings.adventureMapSettings.QuestSpawnInterval) != 0)
      {
        return false;
      }

      if (questAssets == null)
      {
        return false;
      }

      var objID = trigger.GetComponent<IdentifiableMapObject>().mapObjectID;
      var map = AdventureMap.Instance;
      nodePaths.Clear();
      checkedPaths.Clear();

      HashSet<int> endGates = null;
      // A trigger paired with a gate uses that gate as its only end gate and skips the gate trace,
      // which leaves nodePaths empty for the refill below.
      if (trigger.questGatePair != null)
      {
        if (trigger.questGatePair.TriggerUsed)
        {
          // Another chest already consumed it
          return false;
        }
        
        endGates = new HashSet<int>();
        endGates.Add(trigger.questGatePair.GetComponent<IdentifiableMapObject>().mapObjectID);
      }
      else
      {
        map.PathManager.GetAllPathsForNode(objID, ref nodePaths);
        endGates = TraceQuestEndGates(map, objID, nodePaths, ref checkedPaths, debug: willCreateQuest);
        // Cleared so the key trace can walk the same paths that the gate trace already marked.
        checkedPaths.Clear();
      }

      if (nodePaths.Count <= 0)
      {
        map.PathManager.GetAllPathsForNode(objID, ref nodePaths);
      }

      var keys = TraceQuestKeys(map, objID, nodePaths, ref checkedPaths, debug: willCreateQuest);
      if (willCreateQuest)
      {
        if (availableGates != null)
        {
          availableGates.Clear();
          availableGates.UnionWith(endGates);
        }

        if (availableKeys != null)
        {
          availableKeys.Clear();
          availableKeys.UnionWith(keys);
        }

        // These checks run only when creating; a plain query with zero or several gates goes on to
        // candidate filtering.
        if (endGates.Count <= 0)
        {
          Debug.LogError("No end gate found!");
          return false;
        }

        if (endGates.Count > 1)
        {
          Debug.LogError("Too many end gates found, check map path structure! Gates:");
          foreach (var endGateID in endGates)
          {
            Debug.LogWarning(" - gate ID " + endGateID, map.FindMapObjectByID(endGateID).gameObject);
          }

          return false;
        }
      }

      // Find a quest that is possible
      questAssets.GetQuestAssetsAsList(ref potentialQuests);
      // Walks backwards so RemoveAt does not shift entries not yet visited. A quest is dropped
      // when it needs more keys than were found (for example KeyCount 3 with 2 free keys) or when
      // it needs a lock visit and no gate was found.
      for (var i = potentialQuests.Count - 1; i >= 0; i--)
      {
        if (potentialQuests[i].KeyCount > keys.Count)
        {
          potentialQuests.RemoveAt(i);
          continue;
        }
        if (potentialQuests[i].lockMustBeVisited && endGates.Count <= 0)
        {
          potentialQuests.RemoveAt(i);
          continue;
        }
      }
      nodePaths.Clear();
      checkedPaths.Clear();

      if (potentialQuests.Count > 0)
      {
        var mapQuests = CurrentMapQuests;

        // Removes quests that already appear in completedQuestTimes.
        for (var i = potentialQuests.Count - 1; i >= 0; i--)
        {
          if (HaveCompletedQuest(potentialQuests[i].questId))
          {
            // Already did this one
            potentialQuests.RemoveAt(i);
            continue;
          }
        }
      }

      // True only if at least one asset survives every filter.
      return potentialQuests.Count > 0;
    }

    /// <summary>
    /// Reads potentialQuests, freeKeys and freeGates right after its own query fills them. On
    /// refusal, a paired gate is marked used, so later queries through that trigger return false.
    /// </summary>
    public bool BeginQuest(QuestTrigger trigger)
    {
      if (!QueryQuestAvailable(trigger, willCreateQuest: true, availableKeys: freeKeys, availableGates: freeGates))
      {
        if (trigger.questGatePair != null)
        {
          trigger.questGatePair.TriggerUsed = true;
        }

        return false;
      }

      var mapQuests = CurrentMapQuests;

      freeGatesList = new List<int>(freeGates);

      // Candidates are sorted by ascending questPriority, so the lowest value wins; shuffling
      // first means quests of equal priority are not picked in asset order.
      if (potentialQuests.Count > 1)
      {
        potentialQuests.Shuffle();
        potentialQuests.Sort((a, b) =>
        {
          return a.questPriority - b.questPriority;
        });
      }
      potentialQuests.PrintList();

      var potentialQuest = potentialQuests[0];
      // If the top candidate's asset references fail verification, the start is aborted without
      // trying the next candidate.
      if (!potentialQuest.VerifyAssets())
      {
        return false;
      }

      // CurrentPhase is set through the property, but ReadyToStart raises no event and the quest
      // has no objects yet. freeGates holds exactly one gate here, because the query refused zero
      // or several, and the key locations copy freeKeys in set order.
      Quest newQuest = new Quest()
      {
        CurrentPhase = QuestPhase.ReadyToStart,
        asset = potentialQuest,
        questBeginNodeID = trigger.GetComponent<IdentifiableMapObject>().mapObjectID,
        endGateNodeID = freeGatesList[0],
        keyLocations = new List<int>(freeKeys)
      };
      mapQuests.activeQuest = newQuest;

      // create spawn queue
      newQuest.keySpawnQueue = new List<bool>(newQuest.keyLocations.Count);
      // Marks the first KeyCount slots true and then shuffles, so keys land on random locations.
      // Example: 5 locations with KeyCount 2 start as true, true, false, false, false before the
      // shuffle.
      for (var i = 0; i < newQuest.keyLocations.Count; i++)
      {
        newQuest.keySpawnQueue.Add(i < potentialQuest.KeyCount);
      }
      newQuest.keySpawnQueue.Shuffle();

      UnityEngine.Debug.Log("QUEST STARTED: " + newQuest.asset.questId);
      return true;
    }

    /// <summary>
    /// Records the completion, fires the Completed event, reopens the end gate if needed and
    /// retires key nodes at once. Removing quest objects, rebuilding nodes and baking the nav mesh
    /// wait until the completion text has been dismissed.
    /// </summary>
    public void EndQuest(GameObject questObject)
    {
      var timestamp = System.DateTime.UtcNow.Ticks;

      var mapQuests = CurrentMapQuests;

      // This updating sequence must be done this particular order,
      // to pass callback events correctly.
      
      // Completion time must be set before ending the quest
      completedQuestTimes[ActiveQuest.asset.questId] = timestamp;
      ActiveQuest.CurrentPhase = QuestPhase.Completed;

      UnityEngine.Debug.Log("QUEST COMPLETED: " + ActiveQuest.asset.questId);

      // Only for quests whose asset requires a lock visit: an unused gate trigger found under the
      // end gate node is activated through its MapRandomNode.
      if (ActiveQuest.asset.lockMustBeVisited)
      {
        var gateNode = AdventureMap.Instance.FindMapObjectByID(ActiveQuest.endGateNodeID);
        if (gateNode != null)
        {
          var gateTrigger = gateNode.gameObject.GetComponentInChildren<QuestTrigger>(true);
          if (gateTrigger == null)
          {
            Debug.LogWarning("Didn't find QuestTrigger in end gate object " + gateNode);
          }
          else if (gateTrigger.TriggerType == QuestTrigger.QuestTriggerType.QuestGate && !gateTrigger.TriggerUsed)
          {
            // Activate the gate for the next quest
            gateTrigger.GetComponent<MapRandomNode>().OnActivate();
          }
        }
      }

      // Shouldn't be needed, but just in case, always reuse keys between quests
      if (ActiveQuest.keyLocations.Count > 0)
      {
        // Marking each key node used makes TraceQuestKeys skip it in later queries.
        foreach (var keyLocID in ActiveQuest.keyLocations)
        {
          var node = AdventureMap.Instance.FindMapObjectByID(keyLocID);
          if (node != null)
          {
            var keyTrigger = node.GetComponent<QuestTrigger>();
            if (keyTrigger != null)
            {
              keyTrigger.TriggerUsed = true;
            }
          }
        }
      }

      // The callback reads ActiveQuest again, while mapQuests was captured here. activeQuest is
      // cleared only as the callback's last step, so the quest stays active until the text is
      // closed.
      DisplayQuestText(ActiveQuest.asset.GetCompletionText(), null, questObject, delegate
      {
        // by doing any destroy and nav mesh bake before conversation ends, we can break the flow
        // when the player is moved back to the start of the quest path

        var pathsToUpdate = new HashSet<int>();
        var map = AdventureMap.Instance;

        // Cleanup
        foreach (var objID in ActiveQuest.questObjectIDs)
        {
          var pathNodeID = ActiveQuest.GetPathNodeID(objID);

          var questObjNode = map.FindMapObjectByID(objID);
          // An object already gone from the map still has its path node rebuilt.
          if (questObjNode == null)
          {
            pathsToUpdate.Add(pathNodeID);
            continue;
          }

          var objGO = questObjNode.gameObject;
          var locker = objGO.GetComponent<QuestLockObject>();
          if (locker != null)
          {
            // Locker needs navmesh bake so the player is able to move to the path node behind,
            // so always delete it
            pathsToUpdate.Add(pathNodeID);
          }
          var questObject = objGO.GetComponent<QuestObject>();
          // Persisting objects are only flagged as completed and keep both their map entry and
          // their GameObject.
          if (questObject != null && questObject.persistAfterQuestCompletion)
          {
            questObject.QuestCompleted = true;
            continue;
          }

          // The object is removed from the map's registry before its GameObject is destroyed.
          map.DeleteMapObject(objID);
          if (objGO != null)
          {
            Object.Destroy(objGO);
          }
        }

        // The begin node is also now free after marking the quest completed
        pathsToUpdate.Add(ActiveQuest.questBeginNodeID);

        // Level nodes are recreated at every freed path node, and then a single nav mesh bake
        // covers them all.
        foreach (var nodeID in pathsToUpdate)
        {
          map.PathManager.CreateLevelNodes(nodeID);
        }
          
		map.PathManager.BakeNavMesh(true);

        var asset = mapQuests.activeQuest.asset;

        // Create rewards
        if (AdventureMapLevelSelector.HasInstance && AdventureMapLevelSelector.Instance.questCompletionBanner != null)
        {
          AdventureMapLevelSelector.Instance.questCompletionBanner.Open(asset.delayCompletionBanner, asset.rewardType);
        }

        mapQuests.activeQuest = null;
      });
    }

    /// <summary>
    /// Only checks that the active quest's asset has a lock prefab, and logs an error when it does
    /// not; ActiveQuest must be non-null.
    /// </summary>
    public bool GetLock(QuestTrigger trigger)
    {
      if (ActiveQuest.asset.questLockPrefab == null)
      {
        Debug.LogError("Quest lock prefab not set for " + ActiveQuest.asset + "!", ActiveQuest.asset);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Looks up the trigger's map ID in keyLocations and returns the matching keySpawnQueue slot.
    /// Example: keyLocations [12, 30, 44] with queue [false, true, true] give true for node 30 and
    /// false for node 12; an ID not in the list logs an error and returns false.
    /// </summary>
    public bool WillSpawnKeyHere(QuestTrigger trigger)
    {
      if (ActiveQuest.asset.KeyCount == 0 || ActiveQuest.keyLocations.Count <= 0)
      {
        return false;
      }

      var keyLocationIndex = ActiveQuest.keyLocations.IndexOf(trigger.GetComponent<IdentifiableMapObject>().mapObjectID);

      if (keyLocationIndex < 0 || keyLocationIndex >= ActiveQuest.keySpawnQueue.Count)
      {
        Debug.LogErrorFormat(
          "Error in quest key spawning? " +
          "keyLocationIndex:{0}, trigger ID:{1}, quest:{2}, key locations:{3}, key spawn queue:{4}", 
          keyLocationIndex,
          trigger.GetComponent<IdentifiableMapObject>().mapObjectID,
          ActiveQuest.asset.questId, 
          ActiveQuest.keyLocations.ListToString(), 
          ActiveQuest.keySpawnQueue.ListToString());

        return false;
      }

      return ActiveQuest.keySpawnQueue[keyLocationIndex];
    }

    /// <summary>
    /// Caps the keys handed out at the asset's KeyCount and gives a key only where the spawn queue
    /// allows one. Among keys not yet spawned it takes the first in asset order, or a random one
    /// when randomKeyOrder is set, and adds it to spawnedKeys before returning it.
    /// </summary>
    public QuestKeyInfo GetNextKey(QuestTrigger trigger)
    {
      if (ActiveQuest.spawnedKeys.Count >= ActiveQuest.asset.KeyCount)
      {
        return null;
      }

      if (!WillSpawnKeyHere(trigger))
      {
        return null;
      }

      var quest = ActiveQuest.asset;
      var spawnIDs = new List<string>(quest.questKeys.Length);
      // Find a random key that hasn't been spawned yet
      foreach (var keyInfo in quest.questKeys)
      {
        if (ActiveQuest.spawnedKeys.Contains(keyInfo.keyID))
        {
          continue;
        }
        spawnIDs.Add(keyInfo.keyID);
      }

      if (spawnIDs.Count <= 0)
      {
        Debug.LogWarning("No unspawned keys left?");
        return null;
      }

      if (quest.randomKeyOrder)
      {
        spawnIDs.Shuffle();
      }
      var keyID = spawnIDs[0];

      // Create a new key to spawn
      var key = ActiveQuest.asset.GetQuestKeyInfo(keyID);
      ActiveQuest.spawnedKeys.Add(key.keyID);

      return key;
    }

    /// <summary>
    /// Drops only the per-map active quest; completion times and the region counter stay.
    /// </summary>
    public void DeleteQuestDataForMap(string mapInstance)
    {
      mapQuests.Remove(mapInstance);
    }

    /// <summary>
    /// Empty text runs the callback at once; otherwise the callback is handed to the conversation
    /// system or to the fallback message dialog.
    /// </summary>
    public void DisplayQuestText(string text, GameObject leftPortraitTarget, GameObject rightPortraitTarget, DefaultDelegate conversationEndCallback = null)
    {
      if (String.IsNullOrEmpty(text))
      {
        if (conversationEndCallback != null)
        {
          conversationEndCallback();
        }
        return;
      }

      var callbackDone = false;

      try
      {
        text = text.Trim();
        // A leading @ marks a translation key looked up in the Quests category. When no
        // translation exists, the raw text, @ included, is shown in red.
        if (text.StartsWith("@"))
        {
          // Translation needed, it's not resolved by QuateVia script so QuateVia doesn't
          // make 'translations' to be part of the generated language files
          var key = text.Substring(1);
          var transText = Language.Get(key, "Quests");

          if (!string.IsNullOrEmpty(transText))
          {
            text = transText;
          }
          else
          {
            Debug.LogError("Didn't find quest text translation for key '" + key + "'!");
            text = string.Format("<color=#FF0000>{0}</color>", text);
          }
        }

        var dialogShown = false;
        if (ConversationSystem.HasInstance)
        {
          ConversationSystem.Instance.ParseDialogue(text);

          // The left portrait defaults to the avatar when none is given.
          if (leftPortraitTarget == null)
          {
            leftPortraitTarget = AvatarNavigator.Instance.gameObject;
          }

          ConversationSystem.Instance.SetParticipantPortraits(leftPortraitTarget, rightPortraitTarget);

          dialogShown = ConversationSystem.Instance.BeginConversation(conversationEndCallback);
        }

        // If there is no conversation system or it does not start a conversation, the game is
        // paused and a message dialog is shown; closing the dialog unpauses the game and then runs
        // the callback.
        if (!dialogShown)
        {
          Debug.LogWarning("ConversationSystem not usable!");

          Game.SetPaused(true);
          MenuManager.Instance.ShowMessageDialog("Quest updated", text, delegate
          {
            Game.SetPaused(false);

            callbackDone = true;
            if (conversationEndCallback != null)
            {
              conversationEndCallback();
            }
          });
        }
      }
      catch (Exception e)
      {
        Debug.LogException(e);
        // callbackDone is set only by the message dialog, so an exception raised before that point
        // still delivers the callback here.
        if (!callbackDone)
        {
          if (conversationEndCallback != null)
          {
            conversationEndCallback();
          }
        }
      }
    }

    /// <summary>
    /// Depth-first search outward from nodeID through level and random nodes that collects the IDs
    /// of unused key triggers. Gate nodes stop the search, and a node with at most one path is a
    /// dead end, because its only path is the one just taken. Since checkedPaths is shared by
    /// reference with every recursive call, each path is followed once even when the graph has
    /// loops.
    /// </summary>
    public HashSet<int> TraceQuestKeys(AdventureMap map, int nodeID, List<MapPath> nodePaths, ref HashSet<MapPath> checkedPaths, bool debug = false)
    {
      if (checkedPaths == null)
      {
        checkedPaths = new HashSet<MapPath>();
      }

      var keys = new HashSet<int>();
      foreach (var path in nodePaths)
      {
        if (checkedPaths.Contains(path))
        {
          continue;
        }
        checkedPaths.Add(path);

        // Picks whichever end of the path is not the current node.
        var nextPathNode = (path.fromID == nodeID ? path.to : path.from);
        if (nextPathNode == null)
        {
          throw new NullReferenceException("Found null-node in a path! Check paths in path manager; offending path is " + path);
        }

        if (debug)
        {
          Debug.DrawLine(path.from.transform.position + Vector3.up, path.to.transform.position + Vector3.up, Color.white, 5.0f);
        }

        // Nodes of other types are neither reported nor descended into.
        if (nextPathNode.Type == NodeType.LEVEL || nextPathNode.Type == NodeType.RandomNode)
        {
          if (nextPathNode.Type != NodeType.LEVEL)
          {
            // Special logic needed, quest chest etc
            var trigger = nextPathNode.GetComponent<QuestTrigger>();
            if (trigger != null)
            {
              // Just some chest, lock etc
              if (trigger.TriggerType == QuestTrigger.QuestTriggerType.QuestGate)
              {
                // Nothing special here
                continue;
              }

              if (trigger.TriggerType == QuestTrigger.QuestTriggerType.QuestKey && !trigger.TriggerUsed)
              {
                // Found a key!
                keys.Add(trigger.GetComponent<IdentifiableMapObject>().mapObjectID);
              }
            }
          }

          // Descend in search!
          var pathsFromNode = new List<MapPath>();
          map.PathManager.GetAllPathsForNode(nextPathNode.mapObjectID, ref pathsFromNode);
          if (pathsFromNode.Count <= 1)
          {
            // One path per node means dead end
            continue;
          }

          keys.UnionWith(TraceQuestKeys(map, nextPathNode.mapObjectID, pathsFromNode, ref checkedPaths, debug));
        }
      }

      return keys;
    }

    /// <summary>
    /// Same walk as TraceQuestKeys, but it reports unused gates that are reached only after passing
    /// an unused key. keyFound goes down into recursive calls by value, so a key seen deeper never
    /// reaches the caller. Example: on the chain S-K-G, the S-K path resets the flag, K sets it,
    /// and the K-G step adds G, while a gate on a direct S-G path is not added.
    /// </summary>
    public HashSet<int> TraceQuestEndGates(AdventureMap map, int nodeID, List<MapPath> nodePaths, ref HashSet<MapPath> checkedPaths, bool keyFound = false, int startNodeID = 0, bool debug = false)
    {
      if (checkedPaths == null)
      {
        checkedPaths = new HashSet<MapPath>();
      }

      var endGates = new HashSet<int>();
      // Zero marks the top-level call, whose nodeID becomes the start node for all nested calls.
      if (startNodeID == 0)
      {
        startNodeID = nodeID;
      }
      foreach (var path in nodePaths)
      {
        if (checkedPaths.Contains(path))
        {
          continue;
        }
        checkedPaths.Add(path);

        var nextPathNode = (path.fromID == nodeID ? path.to : path.from);
        if (nextPathNode == null)
        {
          throw new NullReferenceException("Found null-node in a path! Check paths in path manager; offending path is " + path);
        }

        // Only search to one direction, don't back-track
        if (path.fromID == startNodeID || path.toID == startNodeID)
        {
          keyFound = false;
        }

        if (debug)
        {
          Debug.DrawLine(path.from.transform.position + Vector3.up, path.to.transform.position + Vector3.up, Color.white, 5.0f);
        }

        if (nextPathNode.Type == NodeType.LEVEL || nextPathNode.Type == NodeType.RandomNode)
        {
          if (nextPathNode.Type != NodeType.LEVEL)
          {
            // Special logic needed, quest chest etc
            var trigger = nextPathNode.GetComponent<QuestTrigger>();

            if (trigger != null)
            {
              // Just some chest, lock etc
              if (trigger.TriggerType == QuestTrigger.QuestTriggerType.QuestGate)
              {
                if (!trigger.TriggerUsed && keyFound)
                {
                  endGates.Add(trigger.GetComponent<IdentifiableMapObject>().mapObjectID);
                }
                // Nothing special here
                continue;
              }

              if (trigger.TriggerType == QuestTrigger.QuestTriggerType.QuestKey && !trigger.TriggerUsed)
              {
                // Found a key!
                keyFound = true;
              }
            }
          }

          // Descend in search!
          var pathsFromNode = new List<MapPath>();
          map.PathManager.GetAllPathsForNode(nextPathNode.mapObjectID, ref pathsFromNode);
          if (pathsFromNode.Count <= 1)
          {
            // One path per node means dead end
            continue;
          }

          endGates.UnionWith(TraceQuestEndGates(map, nextPathNode.mapObjectID, pathsFromNode, ref checkedPaths, keyFound, startNodeID, debug));
        }
      }

      return endGates;
    }

    /// <summary>
    /// Aborts the active quest when its asset is missing or fails verification, or when any spawned
    /// quest object is gone or reports QuestInError. Unlike EndQuest, it records no completion
    /// time, so the same quest can be offered again.
    /// </summary>
    public void CheckForBrokenQuests()
    {
      if (!HasActiveQuest) return;

      bool questInError = false;
      if (ActiveQuest.asset == null)
      {
        // Asset deleted in dev from some wrong script?
        questInError = true;
      }
      else if (!ActiveQuest.asset.VerifyAssets())
      {
        Debug.LogWarning("Quest asset prefab references are not valid, gamespecific quest?");
        questInError = true;
      }
      var map = AdventureMap.Instance;
      if (!questInError)
      {
        foreach (var objID in ActiveQuest.questObjectIDs)
        {
          var node = map.FindMapObjectByID(objID);
          if (node == null)
          {
            Debug.LogWarning("Quest " + ActiveQuest.asset.questId + " object with ID " + objID + " is missing!");
            questInError = true;
            break;
          }
          else
          {
            var questNode = node.GetComponent<QuestObject>();
            if (questNode != null && questNode.QuestInError)
            {
              Debug.LogWarning("Quest " + ActiveQuest.asset.questId + " object " + node + " is in error!");
              questInError = true;
              break;
            }
          }
        }
      }

      if (questInError)
      {
        Debug.Log("Current map: " + map.SaveName + ", active quest: " + (ActiveQuest.asset != null ? ActiveQuest.asset.questId : "(missing!)"));
        Debug.LogError("Quest state is in error, aborting the quest..");
        var pathsToUpdate = new HashSet<int>();
        // Every recorded object is removed if still present; its path node and the begin node get
        // level nodes recreated, followed by one nav mesh bake.
        foreach (var objID in ActiveQuest.questObjectIDs)
        {
          // Remove object
          var node = map.FindMapObjectByID(objID);
          if (node != null)
          {
            map.DeleteMapObject(objID);
            Object.Destroy(node.gameObject);
          }

          pathsToUpdate.Add(ActiveQuest.GetPathNodeID(objID));
        }

        // The begin node is also now free after marking the quest completed
        pathsToUpdate.Add(ActiveQuest.questBeginNodeID);

        foreach (var nodeID in pathsToUpdate)
        {
          map.PathManager.CreateLevelNodes(nodeID);
        }

        map.PathManager.BakeNavMesh(true);

        CurrentMapQuests.activeQuest = null;
      }
    }

    /// <summary>
    /// Candidate list shared between QueryQuestAvailable, which fills and filters it, and
    /// BeginQuest, which sorts it and takes the first entry.
    /// </summary>
    private List<QuestAsset> potentialQuests;

    public bool HaveCompletedQuest(string questID)
    {
      return completedQuestTimes.ContainsKey(questID);
    }
    
    /// <summary>
    /// Calls are removed unless DEBUG_LOG is defined, so the string building costs nothing in other
    /// builds.
    /// </summary>
    [Conditional("DEBUG_LOG")]
    public void PrintState()
    {
      var sb = new System.Text.StringBuilder();
      sb.AppendLine("<color=lime>QUEST STATE:</color>");
      foreach (var kvpQuests in mapQuests)
      {
        sb.Append(" - ");
        sb.Append(kvpQuests.Key);
        sb.Append(": ");
        
        var quest = kvpQuests.Value.activeQuest;
        if (quest != null)
        {
          sb.AppendFormat(" active quest={0}, phase={1}, spawned keys=[{2}], intro ID={3}", 
            quest.asset != null ? quest.asset.questId : "(missing!)",
            quest.CurrentPhase,
            quest.spawnedKeys.ListToString(),
            quest.introObjectID);
        }
        else
        {
          sb.Append("(no active quest)");
        }
        sb.AppendLine();
      }
      
      sb.AppendLine();
      sb.AppendLine("<color=lime>QUEST_COMPLETION_TIMESTAMPS:</color>");
      foreach (var kvpTimestamp in completedQuestTimes)
      {
        sb.Append(" - ");
        sb.Append(kvpTimestamp.Key);
        sb.Append(": ");
        sb.Append(kvpTimestamp.Value);
        sb.AppendLine();
      }
      
      Debug.Log(sb.ToString());
    }

    /// <summary>
    /// Layout: a version byte; the map count as a ushort, then each map instance name followed by
    /// its QuestMapState; the completed count as a ushort, then name and tick pairs; finally the
    /// region counter as an Int32. LoadState reads in the same order.
    /// </summary>
    public void SaveState()
    {
      using (var memStream = new MemoryStream())
      {
        using (var writer = new BinaryWriter(memStream))
        {
          writer.Write(BIN_VERSION);
          writer.Write((ushort)mapQuests.Count);
          if (mapQuests.Count > 0)
          {
            foreach (var kvpMaps in mapQuests)
            {
              writer.Write(kvpMaps.Key);
              kvpMaps.Value.Serialize(writer);
            }
          }
          writer.Write((ushort)completedQuestTimes.Count);
          if (completedQuestTimes.Count > 0)
          {
            foreach (var kvpTimestamps in completedQuestTimes)
            {
              writer.Write(kvpTimestamps.Key);
              writer.Write(kvpTimestamps.Value);
            }
          }

          writer.Write(questRegionCounter);
        }

        var bin = memStream.ToArray();

        // Stored with DoesNotTriggerSaveToServer, so this call alone does not request a server
        // save.
        QuateVia.player.PlayerHandler.CurrentPlayer.progress.SetSetting(
          ProgressID.AdventureQuestState, 
          bin,
          DataChangeImportance.DoesNotTriggerSaveToServer);

        PrintState();
      }
    }

    /// <summary>
    /// A player with no saved blob keeps the current state. Otherwise both dictionaries are cleared
    /// first, so a read error leaves whatever was read before the failure and nothing after it; the
    /// exception is logged, not rethrown.
    /// </summary>
    public void LoadState()
    {
      try
      {
        byte[] bin = null;
        bin = QuateVia.player.PlayerHandler.CurrentPlayer.progress.GetSetting<byte[]>(ProgressID.AdventureQuestState, bin);

        if (bin == null)
        {
          return;
        }

        mapQuests.Clear();
        completedQuestTimes.Clear();

        using (var memStream = new MemoryStream(bin))
        {
          using (var reader = new BinaryReader(memStream))
          {
            var version = reader.ReadByte();
            // Newer versions are still read with the current layout after the warning.
            if (version > BIN_VERSION) Debug.LogWarning("QuestState version is too new, probably causes problems! " + version + " vs " + BIN_VERSION);
            var mapsCount = reader.ReadUInt16();
            if (mapsCount > 0)
            {
              for (var i = 0; i < mapsCount; i++)
              {
                var mapInstance = reader.ReadString();
                var mapState = new QuestMapState();
                mapState.Deserialize(reader, version);
                mapQuests[mapInstance] = mapState;
              }
            }

            mapsCount = reader.ReadUInt16();
            for (var i = 0; i < mapsCount; i++)
            {
              var questID = reader.ReadString();
              var timestamp = reader.ReadInt64();
              completedQuestTimes[questID] = timestamp;
            }

            // Version 1 blobs have no counter, so questRegionCounter keeps its current value.
            if (version >= 2)
            {
              questRegionCounter = reader.ReadInt32();
            }
          }
        }
      }
      catch (Exception e)
      {
        Debug.LogException(e);
        Debug.LogError("Error loading quest states.");
      }

      PrintState();
    }

    /// <summary>
    /// Calls are kept when either UNITY_EDITOR or DEBUG is defined, and removed otherwise.
    /// </summary>
    [Conditional("UNITY_EDITOR")]
    [Conditional("DEBUG")]
    static void Log(string msg, Object context = null)
    {
      Debug.Log(msg, context);
    }
  }
}
