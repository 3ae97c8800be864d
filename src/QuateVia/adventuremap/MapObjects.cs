using System;
using System.Collections.Generic;
using System.IO;
using QuateVia.adventuremap.serialization;
using UnityEngine;

namespace QuateVia.adventuremap
{
    /// <summary>
    /// The level paths whose level nodes have been created, saved with the map on the level nodes' holder.
    /// </summary>
    public class LevelPathState : SaveableScript
    {
        /// <summary>
        /// Pairs are (fromID, toID) and are matched in that order, so a path stored A to B does not
        /// match one from B to A.
        /// </summary>
        private readonly List<KeyValuePair<int, int>> finishedPaths = new List<KeyValuePair<int, int>>();

        public bool HasFinishedPath(MapPath path)
        {
            return finishedPaths.Contains(new KeyValuePair<int, int>(path.fromID, path.toID));
        }

        public void AddFinishedPath(MapPath path)
        {
            if (!HasFinishedPath(path))
                finishedPaths.Add(new KeyValuePair<int, int>(path.fromID, path.toID));
        }

        /// <summary>
        /// Shows the finished paths open and makes them walkable.
        /// </summary>
        public void ColorFinishedPaths(AdventureMap map, Color color)
        {
            foreach (MapPath path in map.PathManager.paths)
            {
                if (HasFinishedPath(path))
                {
                    path.SetRuntimePathColor(color);
                    path.SetNavMeshWalkable();
                }
            }
        }

        /// <summary>
        /// Stored as one flat int list, two entries per path in the order from, to.
        /// </summary>
        public override byte[] SerializeBytes()
        {
            List<int> ids = new List<int>();
            foreach (KeyValuePair<int, int> path in finishedPaths)
            {
                ids.Add(path.Key);
                ids.Add(path.Value);
            }
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            MapSerialization.WriteIntList(writer, ids);
            writer.Flush();
            return stream.ToArray();
        }

        public override void DeserializeBytes(byte[] bytes)
        {
            List<int> ids = MapSerialization.ReadIntList(new BinaryReader(new MemoryStream(bytes)));
            finishedPaths.Clear();
            // Reads pairs only; an odd trailing ID is dropped. Example: [1,2,3] gives just (1,2).
            for (int i = 0; i + 1 < ids.Count; i += 2)
                finishedPaths.Add(new KeyValuePair<int, int>(ids[i], ids[i + 1]));
        }
    }

    /// <summary>
    /// Places an object on the terrain below it, raised by the offset.
    /// </summary>
    public class PlaceOnTerrain : MonoBehaviour
    {
        public Vector3 offset;

        /// <summary>
        /// Casts down from the position onto the layers; gives the point hit, the terrain's normal (averaged over the
        /// sample area around it, when given) and the ID of the object hit.
        /// </summary>
        public static bool GetTerrainPlacement(Vector3 position, out Vector3 placement, out Vector3 normal, out int instanceID, int layerMask, float normalSampleArea = 0f)
        {
            RaycastHit hit;
            // On a miss the outputs keep these defaults: the input position, straight up and ID 0.
            placement = position;
            normal = Vector3.up;
            instanceID = 0;
            // The ray reaches only 50 units down, so terrain farther below counts as no hit.
            if (!Physics.Raycast(position, Vector3.down, out hit, 50f, layerMask))
                return false;
            placement = hit.point;
            normal = hit.normal;
            instanceID = hit.collider.GetInstanceID();
            // The centre normal is summed with hits from four points this far north, south, east
            // and west, then normalised. Samples that miss are left out. Example: with an area of
            // 1 and one miss, four normals are averaged.
            if (normalSampleArea > 0f)
            {
                Vector3 sum = normal;
                foreach (Vector3 sampleDirection in new[] { Vector3.forward, -Vector3.forward, Vector3.right, -Vector3.right })
                {
                    if (Physics.Raycast(position + sampleDirection * normalSampleArea, Vector3.down, out hit, 50f, layerMask))
                        sum += hit.normal;
                }
                normal = sum.normalized;
            }
            return true;
        }
    }

    /// <summary>
    /// What random nodes may spawn: lists of prefabs by spawn type with their probabilities, and how many of each type
    /// a map must or may have.
    /// </summary>
    [Serializable]
    public class MapRandomSpawns
    {
        public List<RandomSpawnList> spawnLists = new List<RandomSpawnList>();
        public List<SpawnRequirement> spawnRequirements = new List<SpawnRequirement>();
        public GameObject fluffSpawnerPrefab;

        private readonly Dictionary<MapRandomNode.RandomNodeSpawnType, int> spawned = new Dictionary<MapRandomNode.RandomNodeSpawnType, int>();
        private int nodesLeft;

        /// <summary>
        /// Starts counting the spawns of a map that has this many random nodes.
        /// </summary>
        public void BeginSpawning(int randomNodeCount)
        {
            spawned.Clear();
            nodesLeft = randomNodeCount;
        }

        /// <summary>
        /// A prefab for a random node, or null for a level: a type still short of its minimum when the nodes left are
        /// only enough for the minimums, else a list chosen by its probability among the allowed types below their maximums.
        /// </summary>
        public GameObject ChooseSpawnable(MapRandomNode.RandomNodeSpawnType allowed, Vector3 position)
        {
            int missing = 0;
            RandomSpawnList forced = null;
            foreach (SpawnRequirement r in spawnRequirements)
            {
                // Only enforced minimums count. missing sums the shortfalls of every type,
                // including types not allowed here.
                int shortfall = r.enforceMin ? r.minSpawns - Count(r.spawnType) : 0;
                if (shortfall <= 0)
                    continue;
                missing += shortfall;
                // The forced list comes from the first short type, in requirement order, that is
                // allowed here and has prefabs.
                if (forced == null && (allowed & r.spawnType) != 0)
                    forced = spawnLists.Find(l => l.spawnType == r.spawnType && l.spawnables.Count > 0);
            }
            // Counted before the check, so nodesLeft means the nodes after this one. Example: with
            // 3 nodes left before the call and 3 spawns missing, 3 > 2 forces a spawn. With 2
            // missing it does not.
            nodesLeft--;
            RandomSpawnList chosen = null;
            if (forced != null && missing > nodesLeft)
            {
                chosen = forced;
            }
            else
            {
                // Lists are tried in order and each passes on its own probability, so earlier
                // lists win more often. Example: two lists at 0.5 give 0.5, 0.25, and 0.25 for no
                // spawn.
                foreach (RandomSpawnList list in spawnLists)
                {
                    if ((allowed & list.spawnType) != 0 && list.spawnables.Count > 0 && !AtMax(list.spawnType) && UnityEngine.Random.value < list.probability)
                    {
                        chosen = list;
                        break;
                    }
                }
            }
            // A null result counts toward no type.
            if (chosen == null)
                return null;
            spawned[chosen.spawnType] = Count(chosen.spawnType) + 1;
            return chosen.spawnables[UnityEngine.Random.Range(0, chosen.spawnables.Count)];
        }

        private int Count(MapRandomNode.RandomNodeSpawnType type)
        {
            int count;
            return spawned.TryGetValue(type, out count) ? count : 0;
        }

        private bool AtMax(MapRandomNode.RandomNodeSpawnType type)
        {
            // Only the first requirement listed for a type is consulted.
            SpawnRequirement r = spawnRequirements.Find(q => q.spawnType == type);
            return r != null && r.enforceMax && Count(type) >= r.maxSpawns;
        }

        internal void GetPrefabs(List<GameObject> prefabs)
        {
            foreach (RandomSpawnList list in spawnLists)
                prefabs.AddRange(list.spawnables);
            // The fluff spawner prefab is always appended after the spawn lists.
            prefabs.Add(fluffSpawnerPrefab);
        }
    }

    /// <summary>
    /// On an object spawned by a random node: the ID of that node.
    /// </summary>
    public class SpawnableNode : SaveableScript
    {
        public int SpawnerObjectID { get; set; }

        public override byte[] SerializeBytes()
        {
            // Four bytes in BitConverter's machine byte order. DeserializeBytes needs at least
            // those four.
            return BitConverter.GetBytes(SpawnerObjectID);
        }

        public override void DeserializeBytes(byte[] bytes)
        {
            SpawnerObjectID = BitConverter.ToInt32(bytes, 0);
        }
    }

    /// <summary>
    /// A script of a spawned object that takes part in its random node's reveal.
    /// </summary>
    public interface IRandomNodeSpawnable
    {
        bool IsVisibleAfterSpawning();

        void OnSpawnedNodeReveal();
    }

    /// <summary>
    /// The meshes that make up the walkable areas of paths.
    /// </summary>
    public class NavPathMeshes : ScriptableObject
    {
        public Mesh[] meshes;
    }
}
