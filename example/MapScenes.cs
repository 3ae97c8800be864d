// The adventure map scenes, as their scene files would hold them: terrain, the map with its node and path managers,
// two portals, empty and random nodes joined by paths (some hidden), quest gates and keys, the level-node prefab and
// the random spawnables, the avatar, the map camera, billboards and the route guidance.
using System.Collections.Generic;
using QuateVia;
using QuateVia.adventuremap;
using QuateVia.adventuremap.serialization;
using QuateVia.avatar;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace QuateViaHost
{
    public static class MapScenes
    {
        /// <summary>
        /// Order matters: Names[0] picks the mirrored side in Build, and the map screen turns this
        /// array into its scene list in the same order.
        /// </summary>
        public static readonly string[] Names = { "MapMeadow", "MapForest" };

        /// <summary>
        /// Built once by Prefabs and shared by every map scene.
        /// </summary>
        private static GameObject levelNode, shop, chest, fluff, dummy;

        public static void Register()
        {
            // Height 0 matches the top face of the terrain box and the y of every node.
            Host.SetWalkablePlane(0f);
            foreach (string name in Names)
                Host.RegisterScene(name, () => Build(name));
        }

        /// <summary>
        /// Portal A (1) - Crossing (3) - Gate (4, pair 5) - Meadow (7) - End gate (5) - Portal B (2), with dead ends: key
        /// node A (6) off the gate, key node B (8) off the meadow, and a dead end (9) off the crossing behind a hidden path.
        /// The path between the meadow and the end gate is drawn from the end gate.
        /// </summary>
        private static void Build(string name)
        {
            Prefabs();
            GameObject root = new GameObject(name);
            // The root stays inactive while components are added and wired, so their Awake and
            // OnEnable wait until it is switched on at the end of Build.
            root.SetActive(false);
            AdventureMap map = root.AddComponent<AdventureMap>();
            root.AddComponent<MapNodeManager>();
            MapPathManager paths = root.AddComponent<MapPathManager>();
            root.AddComponent<NavMeshSurface>();
            root.AddComponent<LocalizedNavMesh>();

            // A unit box scaled to 200×1×200 and centred at y = -0.5 spans y from -1 to 0 and x, z
            // from -100 to 100, so its top is the y = 0 plane and every node (x from -45 to 45)
            // stands on it.
            GameObject terrain = Child(root, "Terrain", Vector3.down * 0.5f, typeof(BoxCollider));
            terrain.layer = Scenes.TerrainLayer;
            terrain.transform.localScale = new Vector3(200f, 1f, 200f);
            // Holder for the NavMeshModifier objects that Path creates, one per path.
            Transform navPaths = Child(root, "_NavMeshPaths_", Vector3.zero).transform;
            GameObject holder = Child(root, "LevelNodes", Vector3.zero, typeof(SaveableMapObject), typeof(LevelPathState));
            // ID 100 is apart from the node IDs 1 to 9.
            holder.GetComponent<SaveableMapObject>().mapObjectID = 100;

            // 1 for the first map and -1 for the other: MapMeadow puts KeyNodeA at z = 20 and
            // KeyNodeB at z = -20, MapForest the reverse; DeadEnd is not mirrored.
            float side = name == Names[0] ? 1f : -1f;
            MapNode portalA = Node(root, "PortalA", 1, new Vector3(-45f, 0f, 0f), typeof(MapPortalNode));
            MapNode portalB = Node(root, "PortalB", 2, new Vector3(45f, 0f, 0f), typeof(MapPortalNode));
            MapNode empty = Node(root, "Crossing", 3, new Vector3(-25f, 0f, 0f));
            MapNode gate = Node(root, "Gate", 4, new Vector3(-5f, 0f, 0f), typeof(MapRandomNode), typeof(QuestTrigger));
            MapNode endGate = Node(root, "EndGate", 5, new Vector3(25f, 0f, 0f), typeof(MapRandomNode), typeof(QuestTrigger));
            MapNode keyA = Node(root, "KeyNodeA", 6, new Vector3(-5f, 0f, 20f * side), typeof(MapRandomNode), typeof(QuestTrigger));
            MapNode middle = Node(root, "Meadow", 7, new Vector3(10f, 0f, 0f), typeof(MapRandomNode));
            MapNode keyB = Node(root, "KeyNodeB", 8, new Vector3(10f, 0f, -20f * side), typeof(MapRandomNode), typeof(QuestTrigger));
            MapNode deadEnd = Node(root, "DeadEnd", 9, new Vector3(-25f, 0f, 20f), typeof(MapRandomNode));
            Host.Set(deadEnd.GetComponent<MapRandomNode>(), "alwaysVisibleAfterSpawning", true);
            Host.Set(gate.GetComponent<QuestTrigger>(), "triggerType", QuestTrigger.QuestTriggerType.QuestGate);
            Host.Set(endGate.GetComponent<QuestTrigger>(), "triggerType", QuestTrigger.QuestTriggerType.QuestGate);
            // Each gate refers to the other, so the pair is linked both ways.
            gate.GetComponent<QuestTrigger>().questGatePair = endGate.GetComponent<QuestTrigger>();
            endGate.GetComponent<QuestTrigger>().questGatePair = gate.GetComponent<QuestTrigger>();
            foreach (MapNode portal in new[] { portalA, portalB })
            {
                // Each portal gets two empty visual children at its own position.
                Host.Set(portal.GetComponent<MapPortalNode>(), "startPortalVisuals", Child(portal.gameObject, "StartVisuals", Vector3.zero));
                Host.Set(portal.GetComponent<MapPortalNode>(), "endPortalVisuals", Child(portal.gameObject, "EndVisuals", Vector3.zero));
            }

            // Each entry runs from its first node to its second; swapping the arguments swaps the
            // IDs and the control points.
            paths.paths = new List<MapPath>
            {
                Path(portalA, empty, MapPathType.Path, navPaths), Path(empty, gate, MapPathType.Path, navPaths),
                Path(gate, middle, MapPathType.Path, navPaths), Path(endGate, middle, MapPathType.Path, navPaths),
                Path(endGate, portalB, MapPathType.Path, navPaths), Path(gate, keyA, MapPathType.Path, navPaths),
                Path(middle, keyB, MapPathType.Path, navPaths), Path(empty, deadEnd, MapPathType.InvisiblePath, navPaths)
            };
            // One LineRenderer prefab shared by all paths.
            GameObject line = Host.MakePrefab(new GameObject("PathLine", typeof(LineRenderer)));
            Host.Set(paths, "pathLinePrefab", line.GetComponent<LineRenderer>());
            Host.Set(paths, "navMeshSurf", root.GetComponent<NavMeshSurface>());
            Host.Set(paths, "terrainLayer", (LayerMask)(1 << Scenes.TerrainLayer));

            map.levelNodesHolder = holder.GetComponent<SaveableMapObject>();
            map.levelNodePrefab = levelNode;
            // These IDs must match the mapObjectID of PortalA (1) and PortalB (2).
            map.startPortalID = 1;
            map.endPortalID = 2;
            map.sunLight = Child(root, "Sun", Vector3.up * 50f, typeof(Light)).GetComponent<Light>();
            // The shop and chest lists have probability 0.5 and the dummy prefab, listed as
            // StickerBook, 0.3; the requirement enforces at least 1 and at most 2 chests.
            map.randomSpawnables = new MapRandomSpawns
            {
                spawnLists = new List<RandomSpawnList> { SpawnList(MapRandomNode.RandomNodeSpawnType.Shop, shop, 0.5f), SpawnList(MapRandomNode.RandomNodeSpawnType.Chest, chest, 0.5f), SpawnList(MapRandomNode.RandomNodeSpawnType.StickerBook, dummy, 0.3f) },
                spawnRequirements = new List<SpawnRequirement> { new SpawnRequirement { spawnType = MapRandomNode.RandomNodeSpawnType.Chest, enforceMin = true, minSpawns = 1, enforceMax = true, maxSpawns = 2 } },
                fluffSpawnerPrefab = fluff
            };

            // PhysicsRaycaster sends pointer events from this camera to 3D colliders, such as the
            // BoxCollider every node and prefab carries.
            GameObject cameraObject = new GameObject("Map Camera", typeof(Camera), typeof(PhysicsRaycaster), typeof(MapCamera));
            cameraObject.tag = "MainCamera";
            // Above and behind PortalA at x = -45, where the avatar is placed.
            cameraObject.transform.position = new Vector3(-45f, 30f, -30f);
            Host.Set(map, "mapCamera", cameraObject.GetComponent<Camera>());
            new GameObject("Billboards", typeof(MapBillboardManager));
            GameObject guidance = new GameObject("Guidance");
            // Same pattern as the root: the arrow prefab is set while inactive, then the object is
            // switched on.
            guidance.SetActive(false);
            guidance.AddComponent<MapGuidanceSystem>();
            Host.Set(guidance.GetComponent<MapGuidanceSystem>(), "guideArrowPrefab", Host.MakePrefab(new GameObject("GuideArrow", typeof(SpriteRenderer))));
            guidance.SetActive(true);

            // Built inactive and switched on after the map root, so the map's components wake
            // first.
            GameObject avatar = new GameObject("Avatar");
            avatar.SetActive(false);
            avatar.transform.position = portalA.transform.position;
            // Body carries the Animator; Head is its child, 1.5 units up.
            GameObject head = Child(Child(avatar, "Body", Vector3.zero, typeof(Animator)), "Head", Vector3.up * 1.5f);
            avatar.AddComponent<AvatarNavigator>();
            avatar.GetComponent<EyeFollower>().head = head.transform;
            // The camera, its nav agent reference and the localized nav mesh all follow the
            // avatar.
            Host.Set(cameraObject.GetComponent<MapCamera>(), "target", avatar.transform);
            Host.Set(cameraObject.GetComponent<MapCamera>(), "avatarNavMeshAgent", avatar.GetComponent<NavMeshAgent>());
            Host.Set(root.GetComponent<LocalizedNavMesh>(), "followTransform", avatar.transform);

            root.SetActive(true);
            avatar.SetActive(true);
        }

        private static void Prefabs()
        {
            // levelNode is made first, so non-null means all prefabs exist; Unity's == also
            // reports a destroyed prefab as null, which rebuilds the whole set.
            if (levelNode != null)
                return;
            levelNode = Prefab("LevelNode", typeof(MapDynamicNode), typeof(SpawnableNode), typeof(MapLevelNode), typeof(PlaceOnTerrain), typeof(NavMeshObstacle));
            levelNode.GetComponent<MapLevelNode>().onActivate = new UnityEvent();
            // Activation calls ShowLevelMenu on the node's own MapLevelNode.
            Host.AddPersistentListener(levelNode.GetComponent<MapLevelNode>().onActivate, levelNode.GetComponent<MapLevelNode>(), "ShowLevelMenu");
            MapBillboard billboard = levelNode.AddComponent<MapBillboard>();
            billboard.billboard = Child(levelNode, "Star", Vector3.up).transform;
            billboard.shadow = Child(levelNode, "Shadow", Vector3.zero, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
            // Placed 0.1 above the terrain.
            levelNode.GetComponent<PlaceOnTerrain>().offset = Vector3.up * 0.1f;

            shop = Prefab("Shop", typeof(MapDynamicNode), typeof(SpawnableNode), typeof(DummyNode), typeof(NavMeshSpace), typeof(RandomAngle));
            // The shop stays on the map after activation.
            shop.GetComponent<DummyNode>().destroyAfterActivation = false;
            chest = Prefab("Chest", typeof(MapDynamicNode), typeof(SpawnableNode), typeof(DummyNode), typeof(GemSpawner), typeof(AppearEffect));
            chest.GetComponent<GemSpawner>().spawnTransform = chest.transform;
            chest.GetComponent<DummyNode>().onActivate = new UnityEvent();
            // Opening a chest calls SpawnRewardGems with the argument 10, from the chest's own
            // transform.
            Host.AddPersistentListener(chest.GetComponent<DummyNode>().onActivate, chest.GetComponent<GemSpawner>(), "SpawnRewardGems", 10);
            GameObject puff = Host.MakePrefab(new GameObject("FluffPuff"));
            fluff = Prefab("Fluff", typeof(MapDynamicNode), typeof(SpawnableNode), typeof(FluffNode));
            // One puff prefab, set to be removed after 1 second.
            Host.Set(fluff.GetComponent<FluffNode>(), "fluffPrefabs", new[] { new FluffNode.FluffPrefab { prefab = puff, autoDestroyAfterSeconds = 1f } });
            dummy = Prefab("Dummy", typeof(MapDynamicNode), typeof(SpawnableNode), typeof(DummyNode));
            Host.RegisterResource("NavMeshDisc", Host.MakePrefab(new GameObject("NavMeshDisc")));
        }

        private static GameObject Prefab(string name, params System.Type[] components)
        {
            // Every prefab gets a BoxCollider before its listed types and a MapObjectClickable
            // after them.
            GameObject prefab = Host.MakePrefab(new GameObject(name, typeof(BoxCollider)));
            foreach (System.Type type in components)
                prefab.AddComponent(type);
            prefab.AddOrGetComponent<MapObjectClickable>();
            return prefab;
        }

        private static MapNode Node(GameObject root, string name, int id, Vector3 position, params System.Type[] components)
        {
            // Each node gets MapNode, BoxCollider and MapObjectClickable before any extra types.
            GameObject node = Child(root, name, position, typeof(MapNode), typeof(BoxCollider), typeof(MapObjectClickable));
            node.GetComponent<MapNode>().mapObjectID = id;
            foreach (System.Type type in components)
                node.AddComponent(type);
            return node.GetComponent<MapNode>();
        }

        private static MapPath Path(MapNode from, MapNode to, MapPathType type, Transform navPaths)
        {
            // Control points sit a quarter of the span from each end toward the other: PortalA
            // (-45) to Crossing (-25) gives direction (20, 0, 0), controlPointFrom (5, 0, 0) and
            // controlPointTo (-5, 0, 0).
            Vector3 direction = to.transform.position - from.transform.position;
            // The modifier is named after both nodes, e.g. "PortalA-Crossing", and sits at the
            // first node's position.
            GameObject modifier = Child(navPaths.gameObject, from.name + "-" + to.name, from.transform.position, typeof(NavMeshModifier));
            return new MapPath { fromID = from.mapObjectID, toID = to.mapObjectID, type = type, controlPointFrom = direction * 0.25f, controlPointTo = -direction * 0.25f, navMeshModifier = modifier.GetComponent<NavMeshModifier>() };
        }

        private static RandomSpawnList SpawnList(MapRandomNode.RandomNodeSpawnType type, GameObject prefab, float probability)
        {
            RandomSpawnList list = new RandomSpawnList();
            Host.Set(list, "spawnables", new List<GameObject> { prefab });
            Host.Set(list, "spawnType", type);
            Host.Set(list, "probability", probability);
            return list;
        }

        private static GameObject Child(GameObject parent, string name, Vector3 localPosition, params System.Type[] components)
        {
            GameObject child = new GameObject(name, components);
            // With worldPositionStays false and localPosition set afterwards, the position is
            // relative to the parent.
            child.transform.SetParent(parent.transform, false);
            child.transform.localPosition = localPosition;
            return child;
        }
    }
}
