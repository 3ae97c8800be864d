/*
 * Keeps a map scene's objects in a dictionary by map object ID, sets a fresh map up, and saves and
 * restores its state as one byte array per save name in the player's progress. Awake registers the
 * children: plain identifiable objects go straight into the dictionary, while saveable ones get
 * this map as ParentMap and have RegisterToMap called. InitializeMap picks the portals, spawns the
 * random nodes and creates the level nodes. SaveContent writes a header and then each saveable
 * object's state, and LoadContent reads the same layout back in the same order. Instance is set in
 * Awake and cleared in OnDestroy only while it still points here.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using QuateVia.adventuremap.serialization;
using QuateVia.player;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuateVia.adventuremap
{
    /// <summary>
    /// The root of a map scene: keeps the map's objects by ID, saves and loads their state in the player's progress
    /// under the map instance's save name, and sets a new map up.
    /// </summary>
    public class AdventureMap : MonoBehaviour
    {
        /// <summary>
        /// Written first by SaveContent; LoadContent reads this byte and moves past it.
        /// </summary>
        private const byte SAVE_VERSION = 1;

        /// <summary>
        /// Set by the most recent Awake, so with two maps loaded it holds the later one.
        /// </summary>
        public static AdventureMap Instance { get; private set; }

        public static bool HasInstance
        {
            get { return Instance != null; }
        }

        [SerializeField]
        private Camera mapCamera = null;
        public Light sunLight;
        public IdentifiableMapObject levelNodesHolder;
        public GameObject levelNodePrefab;
        public MapRandomSpawns randomSpawnables;
        public int startPortalID;
        public int endPortalID;
        /// <summary>
        /// Scene names loaded additively and unloaded by the two coroutines at the end; null means
        /// none.
        /// </summary>
        [SerializeField]
        private string[] additionalScenes = null;

        /// <summary>
        /// Registered objects by mapObjectID; an object registered with an ID already present
        /// replaces the earlier entry.
        /// </summary>
        private readonly Dictionary<int, IdentifiableMapObject> mapObjects = new Dictionary<int, IdentifiableMapObject>();
        /// <summary>
        /// NewObjectID hands out this value. AddMapObject keeps it above every registered ID, so
        /// new IDs start at 1 and pass any ID seen so far.
        /// </summary>
        private int nextObjectID = 1;

        public string SaveName { get; set; }

        public Camera MapCamera
        {
            get { return mapCamera; }
        }

        /// <summary>
        /// Looked up on this GameObject on each access, not cached.
        /// </summary>
        public MapNodeManager NodeManager
        {
            get { return GetComponent<MapNodeManager>(); }
        }

        public MapPathManager PathManager
        {
            get { return GetComponent<MapPathManager>(); }
        }

        private void Awake()
        {
            Instance = this;
            // Passing true includes inactive children, so objects hidden in the scene are
            // registered too.
            foreach (IdentifiableMapObject obj in GetComponentsInChildren<IdentifiableMapObject>(true))
            {
                SaveableMapObject saveable = obj as SaveableMapObject;
                if (saveable == null)
                {
                    AddMapObject(obj);
                    continue;
                }
                saveable.ParentMap = this;
                saveable.RegisterToMap();
            }
        }

        private void OnDestroy()
        {
            if (Instance == this)
                Instance = null;
        }

        internal void AddMapObject(IdentifiableMapObject obj)
        {
            mapObjects[obj.mapObjectID] = obj;
            // Example: registering IDs 7 and then 3 leaves nextObjectID at 8, since Max keeps the
            // higher value whatever the order.
            nextObjectID = Mathf.Max(nextObjectID, obj.mapObjectID + 1);
        }

        internal void RemoveMapObject(IdentifiableMapObject obj)
        {
            // Only the dictionary entry goes; nextObjectID is not lowered, so a removed ID is not
            // handed out again.
            mapObjects.Remove(obj.mapObjectID);
        }

        internal int NewObjectID()
        {
            // Returns the current value, then advances it.
            return nextObjectID++;
        }

        public IdentifiableMapObject FindMapObjectByID(int id)
        {
            IdentifiableMapObject obj;
            return mapObjects.TryGetValue(id, out obj) ? obj : null;
        }

        /// <summary>
        /// Removes the object from the map (it is no longer saved); destroying it is the caller's part.
        /// </summary>
        public void DeleteMapObject(int id)
        {
            // Saveable objects leave through their own RemoveFromMap; any other ID is removed from
            // the dictionary directly.
            SaveableMapObject obj = FindMapObjectByID(id) as SaveableMapObject;
            if (obj != null)
                obj.RemoveFromMap();
            else
                mapObjects.Remove(id);
        }

        /// <summary>
        /// Sets a new map up: the start and end portals, the random nodes' spawns, the avatar at the start portal and the
        /// level nodes on the paths that lead on from it.
        /// </summary>
        public void InitializeMap()
        {
            List<MapPortalNode> portals = NodeManager.FindPortalNodes();
            // Portals are chosen only when no start was set (0) and there are at least two of
            // them.
            if (startPortalID == 0 && portals.Count >= 2)
            {
                int start = Random.Range(0, portals.Count);
                // Adding an offset of 1 to Count-1 and wrapping keeps end different from start:
                // with 4 portals and start 3, an offset of 2 gives end (3+2)%4 = 1.
                int end = (start + Random.Range(1, portals.Count)) % portals.Count;
                startPortalID = portals[start].GetComponent<MapNode>().mapObjectID;
                endPortalID = portals[end].GetComponent<MapNode>().mapObjectID;
            }
            foreach (MapPortalNode portal in portals)
            {
                int id = portal.GetComponent<MapNode>().mapObjectID;
                // Any portal that is neither start nor end becomes a Random portal.
                portal.SetPortalType(id == startPortalID ? MapPortalNode.PortalType.Start : id == endPortalID ? MapPortalNode.PortalType.End : MapPortalNode.PortalType.Random);
            }

            // A null result counts as no random nodes.
            List<MapRandomNode> randomNodes = NodeManager.FindRandomNodes() ?? new List<MapRandomNode>();
            // Resets the per-type spawn counts and sets the nodes left to this count before any
            // node spawns.
            randomSpawnables.BeginSpawning(randomNodes.Count);
            randomNodes.Shuffle();
            foreach (MapRandomNode node in randomNodes)
                node.Spawn(randomSpawnables, this);

            IdentifiableMapObject startPortal = FindMapObjectByID(startPortalID);
            if (startPortal != null)
            {
                if (AvatarNavigator.HasInstance)
                    AvatarNavigator.Instance.SetStartingPosition(startPortal.transform.position);
                // The start portal is hidden when the adventure has no earlier map history.
                if (!AdventureState.Instance.HasEarlierMapHistory)
                    startPortal.gameObject.SetActive(false);
            }
            // Level nodes are created from the start portal before the nav mesh is baked.
            PathManager.CreateLevelNodes(startPortalID);
            PathManager.BakeNavMesh(false);
            Debug.Log("Map " + SaveName + " initialized: " + randomNodes.Count + " random nodes, start portal " + startPortalID + ", end portal " + endPortalID);
        }

        public void SaveContent()
        {
            // The layout in order is: version byte, start and end portal IDs, avatar x, y, z,
            // object count, then per object its ID, prefab name, active flag, x, y, z and script
            // count, and per script its type name and bytes. LoadContent reads in this same order.
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(SAVE_VERSION);
            writer.Write(startPortalID);
            writer.Write(endPortalID);
            // Without an avatar, the origin is saved.
            Vector3 avatar = AvatarNavigator.HasInstance ? AvatarNavigator.Instance.transform.position : Vector3.zero;
            writer.Write(avatar.x);
            writer.Write(avatar.y);
            writer.Write(avatar.z);
            List<SaveableMapObject> saveables = new List<SaveableMapObject>();
            foreach (IdentifiableMapObject obj in mapObjects.Values)
            {
                // Unity's null check also drops entries whose object was destroyed but is still in
                // the dictionary.
                if (obj is SaveableMapObject && obj != null)
                    saveables.Add((SaveableMapObject)obj);
            }
            writer.Write(saveables.Count);
            foreach (SaveableMapObject obj in saveables)
            {
                DynamicMapObject dynamic = obj as DynamicMapObject;
                writer.Write(obj.mapObjectID);
                // A prefab name marks a dynamic object, which LoadContent re-creates when its ID
                // is not in the scene; static objects get an empty name.
                writer.Write(dynamic != null ? dynamic.prefabName : "");
                writer.Write(obj.gameObject.activeSelf);
                Vector3 pos = obj.transform.position;
                writer.Write(pos.x);
                writer.Write(pos.y);
                writer.Write(pos.z);
                List<SaveableScript> scripts = new List<SaveableScript>();
                obj.GetComponents(scripts);
                writer.Write(scripts.Count);
                foreach (SaveableScript script in scripts)
                {
                    // Scripts are keyed by their class's short name; on load, every script of that
                    // class on the object gets the bytes of the last one written.
                    writer.Write(script.GetType().Name);
                    MapSerialization.WriteBytesOrNull(writer, script.SerializeBytes());
                }
            }
            writer.Flush();

            // The per-map dictionary (or a new one) is fetched, updated under SaveName and stored
            // back; this change alone does not trigger a save to the server.
            Dictionary<string, byte[]> maps = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.AdventureMapContents, new Dictionary<string, byte[]>());
            maps[SaveName] = stream.ToArray();
            PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.AdventureMapContents, maps, DataChangeImportance.DoesNotTriggerSaveToServer);
        }

        /// <summary>
        /// Restores the map saved under the save name: static objects left out of it were deleted, dynamic ones are
        /// re-created from their prefabs, and each saveable script gets its state back. False when nothing was saved.
        /// </summary>
        public bool LoadContent()
        {
            byte[] data;
            Dictionary<string, byte[]> maps = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.AdventureMapContents, new Dictionary<string, byte[]>());
            // Returns false when there is no save name or nothing is stored under it, and the map
            // is left as it is.
            if (string.IsNullOrEmpty(SaveName) || !maps.TryGetValue(SaveName, out data))
                return false;

            BinaryReader reader = new BinaryReader(new MemoryStream(data));
            reader.ReadByte();
            startPortalID = reader.ReadInt32();
            endPortalID = reader.ReadInt32();
            Vector3 avatar = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            int count = reader.ReadInt32();
            HashSet<int> saved = new HashSet<int>();
            // Each object's script bytes are held until every saved object exists, so scripts are
            // restored only after the deletions below.
            List<KeyValuePair<SaveableMapObject, Dictionary<string, byte[]>>> states = new List<KeyValuePair<SaveableMapObject, Dictionary<string, byte[]>>>();
            for (int i = 0; i < count; i++)
            {
                int id = reader.ReadInt32();
                string prefabName = reader.ReadString();
                bool active = reader.ReadBoolean();
                Vector3 pos = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
                Dictionary<string, byte[]> scripts = new Dictionary<string, byte[]>();
                int scriptCount = reader.ReadInt32();
                for (int s = 0; s < scriptCount; s++)
                    scripts[reader.ReadString()] = MapSerialization.ReadBytesOrNull(reader);

                saved.Add(id);
                SaveableMapObject obj = FindMapObjectByID(id) as SaveableMapObject;
                // An ID not in the scene that has a prefab name is re-created with its saved ID;
                // with no prefab name it is skipped.
                if (obj == null && prefabName.Length > 0)
                {
                    GameObject prefab = FindPrefab(prefabName);
                    if (prefab == null)
                    {
                        Debug.LogError("No prefab " + prefabName + " for map object " + id);
                        // All of this object's bytes were already read, so skipping keeps the
                        // reader aligned with the next object.
                        continue;
                    }
                    obj = DynamicMapObject.InstantiatePrefab(prefab, this, id).GetComponent<SaveableMapObject>();
                    // Re-created objects go under the level nodes' holder; the saved world
                    // position is set right after.
                    obj.transform.SetParent(levelNodesHolder.transform, false);
                }
                if (obj == null)
                    continue;
                obj.transform.position = pos;
                obj.gameObject.SetActive(active);
                states.Add(new KeyValuePair<SaveableMapObject, Dictionary<string, byte[]>>(obj, scripts));
            }

            // Iterates over a copy, since DeleteMapObject changes the dictionary during the loop.
            foreach (IdentifiableMapObject obj in new List<IdentifiableMapObject>(mapObjects.Values))
            {
                // A saveable object in the scene but absent from the save had been removed before
                // saving, so it is unregistered and destroyed.
                if (obj is SaveableMapObject && !saved.Contains(obj.mapObjectID))
                {
                    DeleteMapObject(obj.mapObjectID);
                    Destroy(obj.gameObject);
                }
            }
            foreach (KeyValuePair<SaveableMapObject, Dictionary<string, byte[]>> state in states)
            {
                List<SaveableScript> scripts = new List<SaveableScript>();
                state.Key.GetComponents(scripts);
                foreach (SaveableScript script in scripts)
                {
                    byte[] bytes;
                    // Scripts with no saved entry, or saved as null, keep their current state.
                    if (state.Value.TryGetValue(script.GetType().Name, out bytes) && bytes != null)
                        script.DeserializeBytes(bytes);
                }
            }
            if (AvatarNavigator.HasInstance)
                AvatarNavigator.Instance.SetStartingPosition(avatar);
            return true;
        }

        /// <summary>
        /// The prefab a dynamic object was spawned from: the level node, a random spawnable or a quest object.
        /// </summary>
        private GameObject FindPrefab(string prefabName)
        {
            // Candidates are searched in this order and the first matching name wins, so a name
            // shared by two prefabs gives the earlier one.
            List<GameObject> prefabs = new List<GameObject> { levelNodePrefab };
            randomSpawnables.GetPrefabs(prefabs);
            QuestAssets questAssets = AdventureState.Instance.QuestState.questAssets;
            if (questAssets != null)
            {
                List<QuestAsset> quests = new List<QuestAsset>();
                questAssets.GetQuestAssetsAsList(ref quests);
                foreach (QuestAsset quest in quests)
                {
                    prefabs.Add(quest.questIntroPrefab);
                    prefabs.Add(quest.questLockPrefab);
                    foreach (QuestKeyInfo key in quest.questKeys)
                        prefabs.Add(key.keyPrefab);
                }
            }
            // Null slots, such as an unset quest prefab, are skipped.
            return prefabs.Find(p => p != null && p.name == prefabName);
        }

        public IEnumerator LoadAdditionalScenes()
        {
            if (additionalScenes == null)
                yield break;
            // Each scene finishes loading before the next one starts.
            foreach (string scene in additionalScenes)
                yield return SceneManager.LoadSceneAsync(scene, LoadSceneMode.Additive);
        }

        public IEnumerator UnloadAdditionalScenes()
        {
            if (additionalScenes == null)
                yield break;
            foreach (string scene in additionalScenes)
            {
                Scene loaded = SceneManager.GetSceneByName(scene);
                // Scenes that are not valid and loaded are skipped.
                if (loaded.IsValidAndLoaded())
                    yield return SceneManager.UnloadSceneAsync(loaded);
            }
        }
    }
}
