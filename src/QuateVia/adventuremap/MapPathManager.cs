/*
 * Holds the map's list of node-to-node paths and answers queries on it by node ID, treating each
 * path as undirected. At startup it drops paths whose nodes can't be found, hides the nav-mesh
 * path holder and, when a line prefab is set, draws each visible path as a LineRenderer sampled
 * from its Bezier curve and optionally dropped onto terrain. When a node is reached,
 * CreateLevelNodes walks outward through empty or non-blocking nodes, spawns evenly spaced level
 * nodes along each unfinished level path and opens that path for navigation. Nav-mesh bakes
 * briefly activate the path holder and raise OnNavMeshCollectSurfaces with true, then hide
 * everything again, either synchronously or through one coroutine at a time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using QuateVia.adventuremap.serialization;
using System.Diagnostics;
using UnityEngine.AI;
using Debug = UnityEngine.Debug;
using SortingLayer = SortingLayerOverride.SortingLayer;

namespace QuateVia.adventuremap
{
    /// <summary>
    /// Keeps path / node data up-to-date, performs useful node-related functions
    /// </summary>
    [DisallowMultipleComponent, ExecuteInEditMode]
    public class MapPathManager : MonoBehaviour
    {
        /// <summary>
        /// Lines are only drawn when this prefab is set; each drawn path keeps its instance in
        /// MapPath.pathLineRenderer so later code can recolor it.
        /// </summary>
        [Header("Runtime Path Lines")]
        [SerializeField] private LineRenderer pathLinePrefab = null;
        /// <summary>
        /// Created on demand by CreatePathLines if left empty; all its children are destroyed on
        /// every redraw, so it should hold nothing but path lines.
        /// </summary>
        [SerializeField] private Transform pathLineHolder = null;
        /// <summary>
        /// Its ToString() result is used as the LineRenderer sorting layer name.
        /// </summary>
        [SerializeField] private SortingLayer lineSortingLayer = 0;
        [SerializeField] private short lineSortingOrder;

        [Header("Nav Mesh Paths")]
        [SerializeField] private NavMeshSurface navMeshSurf = null;
        [SerializeField] private NavPathMeshes navPathMeshes = null;

        /// <summary>
        /// Name of the holder GameObject that should contain path-specific NavMeshModifiers
        /// </summary>
        internal const string NAV_PATH_HOLDER = "_NavMeshPaths_";
        
        /// <summary>
        /// Found by the NAV_PATH_HOLDER name among children; kept inactive in play mode and only
        /// switched on between GatherMeshes and HideMeshes so its modifiers count during a bake.
        /// </summary>
        private GameObject navPathHolder = null;

        /// <summary>
        /// The collection of all paths in the current active level/map
        /// </summary>
        [HideInInspector]
        public List<MapPath> paths = new List<MapPath>();

        /// <summary>
        /// Line sampling density; multiplied by the approximate curve length and clamped to 1..31
        /// segments in CreatePathLines.
        /// </summary>
        [SerializeField]
        private float pathPointsPerUnit = 1f;

        [SerializeField] private bool placeLinesOnTerrain = true;
        /// <summary>
        /// Height added above the terrain hit point for each line vertex, only when
        /// placeLinesOnTerrain is set.
        /// </summary>
        [SerializeField] private float lineOffsetFromTerrain = 0.1f;
        /// <summary>
        /// Mask for every downward terrain raycast, both for line vertices and for spawned level
        /// nodes.
        /// </summary>
        [SerializeField] private LayerMask terrainLayer;

        private AdventureMap _map = null;
        /// <summary>
        /// Non-null while an async bake is in progress; BakeNavMesh ignores further async requests
        /// until the coroutine clears it.
        /// </summary>
        private Coroutine asyncBakeRoutine;

        public int PathCount => paths.Count;

        /// <summary>
        /// Invoked when we want to rebuild the navmesh, show/hide/instantiate all logic relevant
        /// to walls/blockages within the navmesh here.
        /// </summary>
        public static event BoolDelegate OnNavMeshCollectSurfaces;

        /// <summary>
        /// Looked up lazily on the same GameObject and cached; a destroyed component compares equal
        /// to null in Unity, which triggers a new lookup.
        /// </summary>
        public AdventureMap Map
        {
            get
            {
                if (_map == null)
                {
                    _map = GetComponent<AdventureMap>();
                }
                return _map;
            }
        }

        /// <summary>
        /// True once the surface holds nav-mesh data; BakeNavMesh uses the same state to choose a
        /// full synchronous build over an async update.
        /// </summary>
        internal bool NavMeshBaked()
        {
            return navMeshSurf.navMeshData != null;
        }

        private void Start()
        {
            // Runs in edit mode too, because of ExecuteInEditMode, so stale paths are pruned from
            // the serialized list there as well.
            RemovePathsWithMissingNodes();

            if (Application.isPlaying)
            {
                if (!navPathHolder)
                {
                    // The holder may not be assigned yet; it is resolved by name so it can be
                    // hidden until a bake needs it.
                    Transform holder = transform.FindTransformInChildren(NAV_PATH_HOLDER);
                    navPathHolder = holder != null ? holder.gameObject : null;
                }

                if (navPathHolder)
                {
                    navPathHolder.SetActive(false);
                }
            }
            if (pathLinePrefab != null)
            {
                CreatePathLines();
            }
        }

        private void OnDestroy()
        {
            // Clears every subscriber of the static event, so listeners registered for this map
            // don't outlive it and must subscribe again for a new one.
            OnNavMeshCollectSurfaces = null;
        }

        /// <summary>
        /// Create and place dynamic level nodes on level paths with the given amount concentration for a given node.
        /// </summary>
        /// <param name="nodeID">ID of the node whose paths will be checked for dynamically creatable levels</param>
        /// <param name="levelNodesPerUnit">Density of level nodes per unit on path</param>
        /// <param name="maxNodesPerPath">Maximum amount of dynamic nodes created per path</param>
        /// <returns></returns>
        public int CreateLevelNodes(int nodeID, float levelNodesPerUnit = 0.08f, int maxNodesPerPath = 8)
        {
            // Node ID 0 is rejected outright, and nothing is generated in edit mode.
            if (!Application.isPlaying || nodeID == 0) return 0;

            var levelNodeHolder = Map.levelNodesHolder;
            if (levelNodeHolder == null)
            {
                Debug.LogError("Cannot create dynamic level nodes, no level node holder set for the map!");
                return 0;
            }

            var levelPaths = levelNodeHolder.GetComponent<LevelPathState>();
            if (levelPaths == null)
            {
                Debug.LogError("Cannot create dynamic level nodes, LevelPathState is missing!");
                return 0;
            }

            return CreateLevelNodesInternal(nodeID, levelNodesPerUnit, maxNodesPerPath, levelNodeHolder, levelPaths);
        }

        private int CreateLevelNodesInternal(int nodeID, float levelNodesPerUnit, int maxNodesPerPath, IdentifiableMapObject levelNodeHolder, LevelPathState levelPaths)
        {
            //Get all paths for this node.
            var nodePaths = new List<MapPath>();
            // GetAllPathsForNode clears the list first, so a fresh list is filled here.
            GetAllPathsForNode(nodeID, ref nodePaths);
            if (nodePaths.Count <= 0) return 0;

            //Try to find empty level path spurs connected to the given node.
            //If there is a node W that is empty and has a hidden path leading to it from node E (the last one we just visited),
            //as well as a hidden path leading to another empty node S, we need to do a recursive lookup for these paths as well.
            var connectedPaths = new HashSet<MapPath>();
            // GetConnectingEmptyNodePaths throws when a path's far node is unresolved; the
            // exception is logged and no nodes are created for this call.
            try
            {
                GetConnectingEmptyNodePaths(nodeID, nodePaths, ref connectedPaths);
                if (connectedPaths.Count <= 0) return 0;
            }
            catch (System.Exception ex)
            {
                Debug.LogError("Exception while finding connected paths: " + ex);
                return 0;
            }

            int processedPaths = 0;
            foreach (var path in connectedPaths)
            {
                // Only paths of type Path get level nodes; other types reached by the walk are in
                // the set but skipped here.
                if (path.type != MapPathType.Path) 
                    continue;

                // Paths already recorded by LevelPathState are skipped, so calling this again for
                // the same node doesn't spawn duplicates.
                if (levelPaths.HasFinishedPath(path))
                    continue;

                float pathLength = path.ApproximateLength();
                // Example: a 50-unit path at 0.08 nodes per unit gives round(4.0) = 4 nodes; a
                // 200-unit path would give 16, clamped to the default maximum of 8.
                int levelNodeCount = Mathf.Clamp(Mathf.RoundToInt(levelNodesPerUnit * pathLength), 0, maxNodesPerPath);
                if (levelNodeCount <= 0)
                {
                    Debug.LogWarning("No levels will be generated for path " + path + ", maybe it is too short?");
                }
                else
                {
                    // Null on the first call so ComputePathPointEvenly builds its arc-length table
                    // once; it is passed by ref and reused for the other nodes on this path.
                    float[] cachedSegmentLengths = null;
                    int totalNodesCount = levelNodeCount + 2; // Total = instantiated points + source & destination end points

                    for (int i = 0; i < totalNodesCount; ++i) // Skip the first and last ones:
                    {
                        // Ratio along the path 
                        if (i == 0 || i == totalNodesCount - 1) 
                            continue;

                        // With 4 nodes, totalNodesCount is 6 and i runs 1..4, giving ratios 0.2,
                        // 0.4, 0.6 and 0.8, so no node lands on either end node.
                        float ratio = (float)i / (totalNodesCount - 1);
                        float realT;
                        // The ratio is mapped through arc length, so nodes sit at roughly equal
                        // distances along the curve rather than at equal curve parameters.
                        Vector3 pos = path.ComputePathPointEvenly(ratio, ref cachedSegmentLengths, pathLength, out realT);

                        // Casts from 10 units above the curve point down 50 units; on a miss the
                        // curve point is kept as is.
                        if (TerrainRaycast(pos + new Vector3(0, 10f, 0), out var hitInfo))
                        {
                            pos = hitInfo.point;
                        }

                        GameObject node = DynamicMapObject.InstantiatePrefab(Map.levelNodePrefab, Map);
                        // Parented without keeping world position, then placed in world space
                        // below, after the PlaceOnTerrain offset is added.
                        node.transform.SetParent(levelNodeHolder.transform, false);
                        var placeOnTerrain = node.GetComponent<PlaceOnTerrain>();
                        if (placeOnTerrain != null)
                        {
                            pos += placeOnTerrain.offset;
                        }
                        var levelNode = node.GetComponent<MapLevelNode>();
                        if (levelNode != null)
                        {
                            levelNode.OwnerPath = path;
                        }
                        node.transform.position = pos;
                    }
                }
                
                // We want to save level paths so we won't have to generate the level nodes again
                levelPaths.AddFinishedPath(path);

                // Set walkable area for NavMesh
                path.SetNavMeshWalkable();

                // Render level path in the world:
                path.SetRuntimePathColor(MapPath.OPEN_PATH_COLOR);
                // Counted even when no nodes were spawned for it; such a path has still been
                // marked finished, walkable and open above, so it is never retried.
                processedPaths++;

                if (Game.IsDebugBuild)
                {
                    print("Created " + levelNodeCount + " levels for level path " + path);
                }
            }

            // Return the amount of processed paths
            return processedPaths;
        }

        /// <summary>
        /// Depth-first search over undirected paths that succeeds when any path of the current node
        /// touches endNodeID. processedNodes is shared through the recursion so each node is
        /// expanded at most once and cycles end. When routePaths is given, paths are inserted at
        /// the front as the recursion unwinds, so it ends ordered from start toward goal. Example:
        /// with paths 1-2 and 2-3, searching 1 to 3 recurses into 2, whose path 2-3 matches and is
        /// inserted, then 1-2 is inserted before it.
        /// </summary>
        public bool IsNodeReachable(int startNodeID, int endNodeID, HashSet<int> processedNodes = null, List<MapPath> routePaths = null)
        {
            if (processedNodes == null)
                processedNodes = new HashSet<int>();

            //Get all paths for this node.
            var nodePaths = new List<MapPath>();
            GetAllPathsForNode(startNodeID, ref nodePaths);
            if (nodePaths.Count <= 0) return false;

            foreach (var path in nodePaths)
            {
                processedNodes.Add(startNodeID);

                //Check if this path points to the goal node
                if (path.fromID == endNodeID || path.toID == endNodeID)
                {
                    routePaths?.Insert(0, path);
                    return true;
                }

                //Check if another path of this node points to the goal node
                int otherNodeID = (path.fromID == startNodeID) ? path.toID : path.fromID;
                // Skips nodes already expanded; the start node is added above, so the path back to
                // it is never followed.
                if (processedNodes.Contains(otherNodeID)) continue;

                bool result = IsNodeReachable(otherNodeID, endNodeID, processedNodes, routePaths);
                if (result)
                {
                    routePaths?.Insert(0, path);
                    return true;
                }
            }

            // Reached when no path of any reachable node touches the goal, or when the start node
            // has no paths at all.
            return false;
        }

        public void BakeNavMesh(bool asyncBake = true)
        {
            // Only one async bake runs at a time; a synchronous bake is still allowed while one is
            // pending.
            if (asyncBake && asyncBakeRoutine != null)
            {
                return;
            }
            if (navMeshSurf == null)
            {
                Debug.LogError("AdventureMap needs a NavMeshSurface!");
                return;
            }

            if (!navPathHolder)
            {
                navPathHolder = transform.FindTransformInChildren(NAV_PATH_HOLDER).gameObject;
            }

            print($"<color=cyan>Rebuilding nav-mesh..</color>\nAsync: {asyncBake}");

            // UpdateNavMesh needs existing data to update, so the first bake is always a full
            // synchronous build even when async was requested.
            if (!asyncBake || navMeshSurf.navMeshData == null)
            {
                var timer = new Stopwatch();
                timer.Start();

                // Order matters: blockers and path modifiers must be active while the surface
                // collects sources, and are hidden again right after.
                GatherMeshes();
                navMeshSurf.BuildNavMesh();
                HideMeshes();

                timer.Stop();
                Debug.Log("<color=cyan>Nav mesh bake took " + timer.ElapsedMilliseconds + " ms.</color>");
            }
            else
            {
                asyncBakeRoutine = StartCoroutine(AsyncNavMeshBakeRoutine());
            }
        }

        private void HideMeshes()
        {
            navPathHolder.SetActive(false);
            // Subscribers get false to hide what they showed for the bake.
            OnNavMeshCollectSurfaces?.Invoke(false);
        }

        private void GatherMeshes()
        {
            navPathHolder.SetActive(true);
            // Subscribers get true to show or create the walls and blockages that should shape the
            // nav mesh.
            OnNavMeshCollectSurfaces?.Invoke(true);
        }

        private IEnumerator AsyncNavMeshBakeRoutine()
        {
            var timer = new Stopwatch();
            timer.Start();
            // Waits one frame and then one physics step before collecting sources.
            yield return null;
            yield return new WaitForFixedUpdate();

            GatherMeshes();
            // Sources are collected when UpdateNavMesh is called, so the meshes can be hidden
            // right after it while the update itself runs asynchronously.
            var updateOperation = navMeshSurf.UpdateNavMesh(navMeshSurf.navMeshData);
            HideMeshes();

            yield return updateOperation;

            // Cleared only after the operation completes, which lets the next async bake through.
            asyncBakeRoutine = null;

            timer.Stop();
            Debug.Log("<color=cyan>Async nav mesh bake took " + timer.ElapsedMilliseconds + " ms.</color>");
        }

        /// <summary>
        /// Renders all known connections between nodes as path lines for the currently active map.
        /// </summary>
        [ContextMenu("Recreate path lines")]
        private void CreatePathLines()
        {
            // Only runs in play mode, so the context menu entry does nothing in the editor; with
            // no paths, any existing lines are left untouched.
            if (paths.Count <= 0 || !Application.isPlaying) return;

            if (pathLineHolder == null)
            {
                // Create new holder transform for path lines:
                var holder = new GameObject("Runtime Path Lines");
                holder.transform.SetParent(transform, false);
                pathLineHolder = holder.transform;
            }

            // Destroy old path lines:
            for (int i = pathLineHolder.childCount - 1; i >= 0; --i)
            {
                // Iterates backwards over the children; Destroy is deferred to the end of the
                // frame, so childCount doesn't change during the loop.
                Object.Destroy(pathLineHolder.GetChild(i).gameObject);
            }

            foreach (var p in paths)
            {
                // Endpoint references are resolved from IDs only when missing, and they stay set
                // for later calls such as GetConnectingEmptyNodePaths.
                if (p.@from == null)
                {
                    p.@from = Map.NodeManager.FindMapNodeByID(p.fromID);
                }
                if (p.to == null)
                {
                    p.to = Map.NodeManager.FindMapNodeByID(p.toID);
                }

                // Paths whose nodes can't be found get no line and keep a null pathLineRenderer.
                if (p.@from == null || p.to == null)
                {
                    continue;
                }

                // Invisible paths are resolved above but never drawn.
                if (p.type == MapPathType.InvisiblePath)
                {
                    continue;
                }

                var newPathLine = Instantiate(pathLinePrefab, p.from.transform.position, pathLinePrefab.transform.rotation);
                newPathLine.transform.SetParent(pathLineHolder, true);

                // Level paths (type Path) start in the closed color and are recolored open once
                // finished; every other visible type is drawn open at once.
                newPathLine.startColor = newPathLine.endColor = (p.type == MapPathType.Path ? MapPath.CLOSED_PATH_COLOR : MapPath.OPEN_PATH_COLOR);

                p.pathLineRenderer = newPathLine;

                // Sample also discarded/closed paths, because we might want to enable a closed path later:
                float lineLength = p.ApproximateLength();

                // Example: a 12.4-unit curve at 1 point per unit rounds to 12 segments, so 13
                // positions are set below; long curves are capped at 31 segments, very short ones
                // get 1.
                int pathPoints = Mathf.Clamp(Mathf.RoundToInt(lineLength * pathPointsPerUnit), 1, 31);

                // Optimize straight paths for fewer line points:
                if (!placeLinesOnTerrain)
                {
                    // When the curve is within 0.025 units of the straight distance between its
                    // ends, it is treated as straight and drawn with 2 positions.
                    if (Mathf.Abs(lineLength - (p.from.transform.position - p.to.transform.position).magnitude) < 2.5e-2f)
                    {
                        // Between 2 nodes is close enough - needless to have more points.
                        pathPoints = 1;
                    }
                }

                // Setup path line:
                newPathLine.sortingLayerName = lineSortingLayer.ToString();
                newPathLine.sortingOrder = lineSortingOrder;
                newPathLine.useWorldSpace = true;
                newPathLine.positionCount = pathPoints + 1;
                for (int k = 0; k <= pathPoints; ++k)
                {
                    // k runs from 0 to pathPoints inclusive, so ratios start at 0 and end at
                    // exactly 1, covering both end nodes.
                    float ratio = ((float)k / pathPoints);
                    newPathLine.SetPosition(k, p.GetPathPoint(ratio));
                }

                // Place the path points on terrain if set:
                if (placeLinesOnTerrain)
                {
                    for (int k = 0; k < newPathLine.positionCount; ++k)
                    {
                        Vector3 pos = newPathLine.GetPosition(k);
                        // Casts from 20 units above each vertex down 50 units, so terrain from 20
                        // above to 30 below is found; vertices with no hit keep their curve height
                        // and get no offset.
                        if (TerrainRaycast(pos + (Vector3.up * 20f), out var hitInfo))
                        {
                            pos = hitInfo.point;
                            pos.y += lineOffsetFromTerrain;
                            newPathLine.SetPosition(k, pos);
                        }
                    }
                }
            }

            // Finally color finished paths if they exist on level paths:
            var levelPaths = Map.levelNodesHolder != null ? Map.levelNodesHolder.GetComponent<LevelPathState>() : null;
            if (levelPaths != null)
            {
                // Runs after every line exists, so paths already finished in saved state get the
                // open color instead of the closed default.
                levelPaths.ColorFinishedPaths(Map, MapPath.OPEN_PATH_COLOR);
            }

            // Update innovative animated path tracker if present:
            if (MapGuidanceSystem.HasInstance)
            {
                MapGuidanceSystem.Instance.HighlightMainRoute(Map);
            }
        }

        private bool TerrainRaycast(Vector3 pos, out RaycastHit hitInfo)
        {
            // Casts straight down for at most 50 units against terrainLayer only.
            return Physics.Raycast(pos, Vector3.down, out hitInfo, 50f, terrainLayer);
        }

        private void Update()
        {
            // ExecuteInEditMode makes Update run in the editor too; queued level creation is only
            // handled during play.
            if (Application.isPlaying)
            {
                AdventureState.Instance.HandleQueuedLevelCreation();
            }
        }

        /// <summary>
        /// Returns paths that start at or end at given node.
        /// </summary>
        public void GetAllPathsForNode(int nodeID, ref List<MapPath> nodePaths)
        {
            // Clears the caller's list first so it can be reused between calls; either end may
            // match, so direction doesn't matter.
            nodePaths.Clear();
            foreach (var path in paths)
            {
                if (path.toID == nodeID || path.fromID == nodeID)
                {
                    nodePaths.Add(path);
                }
            }
        }

        /// <summary>
        /// Depth-first walk collecting every path reachable from nodeID by passing only through
        /// empty nodes or nodes whose IPathBlockingObject doesn't block until activated. Every path
        /// in the given list is added whatever its type, including one leading to a blocking or
        /// ordinary node; the walk just doesn't continue past that node. It reads the runtime
        /// from/to references, so those must already be resolved.
        /// </summary>
        public void GetConnectingEmptyNodePaths(int nodeID, List<MapPath> nodePaths, ref HashSet<MapPath> connectingPaths)
        {
            if (connectingPaths == null)
                connectingPaths = new HashSet<MapPath>();

            foreach (var p in nodePaths)
            {
                // The set doubles as the visited marker; MapPath equality compares fromID, toID
                // and type, so a cycle stops here.
                if (connectingPaths.Contains(p)) 
                    continue;

                connectingPaths.Add(p);

                var otherNode = p.fromID == nodeID ? p.to : p.from;
                if (otherNode == null)
                {
                    // Thrown rather than skipped; CreateLevelNodesInternal catches it and aborts
                    // the whole generation.
                    throw new System.NullReferenceException($"Found null-node in a path! Check paths in path manager; offending path is {p}");
                }

                var blockingObject = otherNode.GetComponent<IPathBlockingObject>();
                if (otherNode.Type == NodeType.EmptyNode || blockingObject != null)
                {
                    if (otherNode.Type != NodeType.EmptyNode)
                    {
                        // A non-empty node is only passed through when its blocking object reports
                        // that it doesn't block until activated, as FluffNode does.
                        if (blockingObject == null || blockingObject.BlocksPathUntilActivated())
                        {
                            continue;
                        }
                    }

                    var otherNodePaths = new List<MapPath>();
                    GetAllPathsForNode(otherNode.mapObjectID, ref otherNodePaths);
                    // A node with a single path is a dead end: its only path is the one just
                    // added, so there is nothing further to follow.
                    if (otherNodePaths.Count <= 1) continue;

                    GetConnectingEmptyNodePaths(otherNode.mapObjectID, otherNodePaths, ref connectingPaths);
                }
            }
        }

        /// <summary>
        /// Same matching as GetAllPathsForNode without building a list.
        /// </summary>
        public int CountAllPathsForNode(int nodeID)
        {
            int count = 0;
            foreach (var p in paths)
            {
                if (p.fromID == nodeID || p.toID == nodeID)
                {
                    ++count;
                }
            }
            return count;
        }

        public bool AddPathBetween(MapNode a, MapNode b, MapPathType type)
        {
            // Rejects a second path between the same two nodes in either direction, whatever the
            // type of the existing one.
            if (GetPathBetween(a.mapObjectID, b.mapObjectID) != null)
            {
                return false;
            }

            // The node references are set here because SetToStraightLine reads both transforms.
            var newPath = new MapPath
            {
                from = a,
                fromID = a.mapObjectID,
                to = b,
                toID = b.mapObjectID,
                type = type,
            };
            // Control points are derived from the offset between the two nodes' positions.
            newPath.SetToStraightLine();
            paths.Add(newPath);
            return true;
        }

        public bool RemovePathBetween(int nodeIdA, int nodeIdB)
        {
            // Removes only the first path found between the two nodes, in either direction.
            for (int i = 0; i < paths.Count; ++i)
            {
                var path = paths[i];
                if ((path.fromID == nodeIdA && path.toID == nodeIdB) ||
                    (path.fromID == nodeIdB && path.toID == nodeIdA))
                {
                    paths.RemoveAt(i);
                    return true;
                }
            }

            return false;
        }

        public bool RemoveAllPathsForNode(int nodeID, bool destroyNavMeshPaths = false)
        {
            bool removedAny = false;
            // Walks backwards so RemoveAt doesn't shift an unvisited entry into the current index.
            for (int i = paths.Count - 1; i >= 0; --i)
            {
                var path = paths[i];
                if (path.fromID == nodeID || path.toID == nodeID)
                {
                    paths.RemoveAt(i);
                    removedAny = true;

                    // Remove nav mesh modification (when in play mode only):
                    if (destroyNavMeshPaths && Application.isPlaying && path.navMeshModifier != null)
                    {
                        // Destroys the modifier's whole GameObject and clears the reference, only
                        // in play mode and only when asked.
                        Destroy(path.navMeshModifier.gameObject);
                        path.navMeshModifier = null;
                    }
                }
            }
            return removedAny;
        }

        /// <summary>
        /// Find a path between two nodes.
        /// </summary>
        /// <param name="nodeIdA">ID of start node</param>
        /// <param name="nodeIdB">ID of end node</param>
        /// <returns><code>null</code> if such a path does not exist, <code>MapPath</code> otherwise</returns>
        public MapPath GetPathBetween(int nodeIdA, int nodeIdB)
        {
            // Linear search; direction doesn't matter, and the first match is returned.
            foreach (var path in paths)
            {
                if ((path.fromID == nodeIdA && path.toID == nodeIdB) ||
                    (path.fromID == nodeIdB && path.toID == nodeIdA))
                {
                    return path;
                }
            }
            return null;
        }

        public bool HasPathBetween(int nodeIdA, int nodeIdB)
        {
            return GetPathBetween(nodeIdA, nodeIdB) != null;
        }

        public bool HasPathBetween(MapNode a, MapNode b)
        {
            return GetPathBetween(a.mapObjectID, b.mapObjectID) != null;
        }

        public void RemovePathsWithMissingNodes()
        {
            int removed = 0;
            // Walks backwards so removals don't skip entries; a path is dropped when either end ID
            // has no node.
            for (int i = paths.Count - 1; i >= 0; --i)
            {
                var p = paths[i];
                if (Map.NodeManager.FindMapNodeByID(p.fromID) == null ||
                    Map.NodeManager.FindMapNodeByID(p.toID) == null)
                {
                    paths.RemoveAt(i);
                    ++removed;
                }
            }

            // Logs even when nothing was removed.
            Debug.Log("Removed " + removed + " paths with missing nodes.");
        }

        /// <summary>
        /// Rebinds the runtime references of every path naming this node's ID to the given object.
        /// Because of the else-if, a path from the node to itself only gets its from end set.
        /// </summary>
        internal void RefreshPathsForNode(MapNode node)
        {
            int id = node.mapObjectID;
            foreach (var p in paths)
            {
                if (p.fromID == id)
                {
                    p.from = node;
                }
                else if (p.toID == id)
                {
                    p.to = node;
                }
            }
        }
    }
}
