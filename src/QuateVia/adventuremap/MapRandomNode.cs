/*
 * A random node chooses a prefab from the map's spawn tables, filtered by its allowed types, and
 * falls back to the level node prefab when nothing is chosen. It places the result on the terrain
 * below and keeps it hidden until activation, unless it is meant to be visible at once.
 * Quest-trigger nodes may not spawn levels; they get a hidden fluff object instead. Activating the
 * node reveals the spawned object and disables the node itself, unless a quest trigger takes the
 * activation. Its save data holds the activated flag and the spawned object's ID, which lets the
 * object be found again after loading.
 */
using System;
using System.Collections.Generic;
using QuateVia.adventuremap.serialization;
using UnityEngine;

namespace QuateVia.adventuremap {

	[DisallowMultipleComponent]
	public class MapRandomNode : MapNodeState, IPathBlockingObject {

		/// <summary>
		/// Bit values 1, 2 and 8; no member uses 4.
		/// </summary>
		[Flags]
		public enum RandomNodeSpawnType {
			Shop = 1 << 0,
			StickerBook = 1 << 1,
			Chest = 1 << 3
		}

		[Header("Random node")]
		[BitMask]
		[Tooltip("Types of dynamic nodes that can spawn here. Levels can always spawn.")]
		public RandomNodeSpawnType allowedSpawnableNodes = (RandomNodeSpawnType)~0; // all on at start

		[SerializeField]
		[Tooltip("If true, the thing spawned here is visible (revealed) without user interaction. " +
			"Useful for \"dead end\" random nodes, so the player can see what's waiting at the end of the path.")]
		private bool alwaysVisibleAfterSpawning = false;

		[Tooltip("When activating other nodes (such as clearing levels) within this distance from this random node, it is also auto-activated.")]
		public float autoActivationDistance = 10;

		/// <summary>
		/// Saved so OnActivate can find the object by ID when spawnedObject is null after loading;
		/// zero means nothing was spawned.
		/// </summary>
		private int spawnedObjectID = 0;
		private GameObject spawnedObject = null;

		public override NodeType Type { get { return NodeType.RandomNode; } }

		public bool Activated { get; internal set; }

		/// <summary>
		/// Any exception while spawning logs an error and deactivates this node.
		/// </summary>
		internal void Spawn(MapRandomSpawns randomSpawns, AdventureMap map) {
			try {
				bool isQuestNode = GetComponent<QuestTrigger>() != null;

				// Quest nodes pass allowLevelSpawns false, so when no spawnable is chosen DoSpawn
				// returns true with a null object.
				bool spawnedLevel = DoSpawn(gameObject, out spawnedObject, allowedSpawnableNodes, randomSpawns, map, allowLevelSpawns: !isQuestNode);
				if (spawnedObject != null) {
					spawnedObjectID = spawnedObject.GetComponent<IdentifiableMapObject>().mapObjectID;
				}

				// A non-level spawn is shown at once when alwaysVisibleAfterSpawning is set and
				// only one path reaches this node, or when its IRandomNodeSpawnable reports itself
				// as visible; otherwise it is deactivated until OnActivate.
				if (!spawnedLevel) {
					// successful spawn
					
					bool isVisible = alwaysVisibleAfterSpawning;
					if (!alwaysVisibleAfterSpawning) {
						// check if spawned thing is always visible
						IRandomNodeSpawnable spawnable = spawnedObject.GetComponent<IRandomNodeSpawnable>();
						if (spawnable != null) {
							isVisible = spawnable.IsVisibleAfterSpawning();
						}
					} else {
						// check that there's only one connection to this node (should be "deadend")
						int mapObjectID = GetComponent<IdentifiableMapObject>().mapObjectID;
						// With more than one path, the dead-end setting is ignored and the object
						// stays hidden.
						if (map.PathManager.CountAllPathsForNode(mapObjectID) > 1) {
							Debug.LogError("Random node " + gameObject.name + " has several path connections while having \"" +
								"Always visible after spawning\" set! That setting is intended for dead-ends only, where only one path connects to the node.",
								gameObject);
							isVisible = false;
						}
					}

					if (isVisible) {
						OnActivate();
					} else {
						// turn off rendering, but leave the actual thing behind
						spawnedObject.SetActive(false);
					}

				} else if (GetComponent<QuestTrigger>() == null) {
					// spawned level itself :), nothing is unlocked by a quest trigger, so activate by default
					OnActivate();

				} else {
					// quest trigger, and we spawned a level -> instantiate some fluff and put it out of sight!
					InstantiateSpawn(gameObject, transform.position, out spawnedObject, map.randomSpawnables.fluffSpawnerPrefab, map);
					// Storing the fluff's ID lets OnActivate find it after loading.
					spawnedObjectID = spawnedObject.GetComponent<IdentifiableMapObject>().mapObjectID;
					spawnedObject.SetActive(false);
				}

			} catch (Exception e) {
				Debug.LogError("Unable to spawn random node " + gameObject + "!: " + e);
				gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Returns true whenever the choice fell back to the level prefab, including when levels
		/// are not allowed and nothing is spawned; any other spawn returns false.
		/// </summary>
		internal static bool DoSpawn(GameObject spawner, out GameObject spawnedObject, RandomNodeSpawnType allowedSpawnableNodes, MapRandomSpawns randomSpawns, AdventureMap map, bool allowLevelSpawns) {
			Vector3 spawnPos = spawner.transform.position;
			bool spawnedLevel = false;

			GameObject spawnPrefab = randomSpawns.ChooseSpawnable(allowedSpawnableNodes, spawnPos);
			if (spawnPrefab == null) {
				spawnPrefab = map.levelNodePrefab;
				spawnedLevel = true;

				if (!allowLevelSpawns) {
					// not allowed to create a level :/
					spawnedObject = null;
					return true;
				}
			}

			// place on terrain
			RaycastHit hitInfo;
			// Casts down from 5 units above the spawner for 50 units against the Terrain layer
			// only; a spawner at y 10 probes from y 15 to y -35. On a miss the spawner position is
			// used unchanged.
			if (Physics.Raycast(spawnPos + new Vector3(0f, 5f, 0f), Vector3.down, out hitInfo, 50f, 1 << LayerMask.NameToLayer("Terrain"))) {
				spawnPos = hitInfo.point;
				var placeOnTerrain = spawnPrefab.GetComponent<PlaceOnTerrain>();
				if (placeOnTerrain != null) {
					// The prefab's PlaceOnTerrain offset is added only when the ray hit.
					spawnPos += placeOnTerrain.offset;
				}
			}

			InstantiateSpawn(spawner, spawnPos, out spawnedObject, spawnPrefab, map);
			return spawnedLevel;
		}

		/// <summary>
		/// Parents under levelNodesHolder before setting the world position, then records the
		/// spawner's ID on the SpawnableNode.
		/// </summary>
		private static void InstantiateSpawn(GameObject spawner, Vector3 spawnPos, out GameObject spawnedObject, GameObject spawnPrefab, AdventureMap map) {
			spawnedObject = DynamicMapObject.InstantiatePrefab(spawnPrefab, map);
			spawnedObject.transform.SetParent(map.levelNodesHolder.transform, false);
			spawnedObject.transform.position = spawnPos;

			var spawnedNode = spawnedObject.GetComponent<SpawnableNode>();
			if (spawnedNode == null) {
				Debug.LogError("Prefabs spawned by RandomNode need to have SpawnableNode-component!", spawnPrefab);
			} else {
				spawnedNode.SpawnerObjectID = spawner.GetComponent<IdentifiableMapObject>().mapObjectID;
			}
		}

		public override void OnActivate() {
			// Runs at most once, because both the quest branch and the reveal branch set
			// Activated.
			if (Activated) {
				return;
			}

			if (spawnedObject == null && spawnedObjectID != 0) {
				// if spawned object was not instantiated this session (e.g. quest), try to find it
				var saveable = GetComponent<SaveableMapObject>();
				var foundObject = saveable.ParentMap.FindMapObjectByID(spawnedObjectID);
				if (foundObject != null) {
					spawnedObject = foundObject.gameObject;
				}
			}

			var questTrigger = GetComponent<QuestTrigger>();
			// When the quest trigger takes the activation, the node hides and counts as activated,
			// but the spawned object stays hidden.
			if (questTrigger != null && questTrigger.OnActivate()) {
				// quest trigger activated! don't activate spawned object..
				Debug.Log(" QUEST trigger activated, skipping random node activation..", gameObject);
				gameObject.SetActive(false);
				Activated = true;
				return;
			}

			// Activated stays false here, so a later call can try again.
			if (spawnedObject == null) {
				Debug.LogError("Couldn't find spawned object, cannot activate! Spawn ID: " + spawnedObjectID);
				return;
			}

			spawnedObject.SetActive(true);
			gameObject.SetActive(false);
			Activated = true;

			// let the gameobject know it can start doing its thing (ie. spawned level does emojipopup)
			IRandomNodeSpawnable spawnable = spawnedObject.GetComponent<IRandomNodeSpawnable>();
			if (spawnable != null) {
				spawnable.OnSpawnedNodeReveal();
			}
		}

		/// <summary>
		/// Blocks while a quest trigger says so. Otherwise it unblocks only after activation, when
		/// the spawned object implements IPathBlockingObject and reports that it does not block, so
		/// an activated node whose object lacks the interface still blocks.
		/// </summary>
		public bool BlocksPathUntilActivated() {
			// quest triggers allow by default
			var questTrigger = GetComponent<QuestTrigger>();
			if (questTrigger != null && questTrigger.IsQuestTriggerBlockingPath()) {
				return true;
			}

			if (Activated && spawnedObject != null) {
				IPathBlockingObject blocker = spawnedObject.GetComponent<IPathBlockingObject>();
				if (blocker != null && blocker.BlocksPathUntilActivated() == false) {
					return false;
				}
			}

			return true;
		}

		public void UnblockPath() {

		}

		/// <summary>
		/// Layout: Activated as one byte, then spawnedObjectID as a 4-byte int, 5 bytes in all;
		/// DeserializeBytes reads them in the same order.
		/// </summary>
		public override byte[] SerializeBytes() {
			using (var memoryStream = new System.IO.MemoryStream()) {
				using (var writer = new System.IO.BinaryWriter(memoryStream)) {
					writer.Write(Activated);
					writer.Write(spawnedObjectID);
				}
				return memoryStream.ToArray();
			}
		}

		/// <summary>
		/// There is no version byte, so the data must match this layout exactly; shorter data makes
		/// BinaryReader throw.
		/// </summary>
		public override void DeserializeBytes(byte[] bytes) {
			using (var memoryStream = new System.IO.MemoryStream(bytes)) {
				using (System.IO.BinaryReader reader = new System.IO.BinaryReader(memoryStream)) {
					Activated = reader.ReadBoolean();
					spawnedObjectID = reader.ReadInt32();
				}
			}
		}
	}

	/// <summary>
	/// One spawn table entry: candidate prefabs for a single spawn type, with a probability between
	/// 0.001 and 1.
	/// </summary>
	[Serializable]
	public class RandomSpawnList {
		[SerializeField]
		internal List<GameObject> spawnables = null;
		[SerializeField]
		internal MapRandomNode.RandomNodeSpawnType spawnType = MapRandomNode.RandomNodeSpawnType.Shop;
		[SerializeField]
		[Range(0.001f, 1f)]
		internal float probability = 1f;
	}

	/// <summary>
	/// Minimum and maximum spawn counts for one type, each paired with its own enforce flag. The
	/// default constructor leaves the type with no flags and both bounds off; the copy constructor
	/// copies all five fields.
	/// </summary>
	[Serializable]
	public class SpawnRequirement {
		public MapRandomNode.RandomNodeSpawnType spawnType;
		public bool enforceMin;
		public int minSpawns;
		[Space]
		public bool enforceMax;
		public int maxSpawns;

		public SpawnRequirement() {
			spawnType = 0;
			enforceMin = enforceMax = false;
			minSpawns = maxSpawns = 0;
		}

		public SpawnRequirement(SpawnRequirement r) {
			spawnType = r.spawnType;
			enforceMin = r.enforceMin;
			enforceMax = r.enforceMax;
			minSpawns = r.minSpawns;
			maxSpawns = r.maxSpawns;
		}
	}
}
