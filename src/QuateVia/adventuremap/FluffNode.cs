using System;
using QuateVia.adventuremap.serialization;
using QuateVia.sound;
using UnityEngine;

namespace QuateVia.adventuremap
{
    [DisallowMultipleComponent]
    public class FluffNode : MapNodeState, IPathBlockingObject
    {
        [Header("Fluff effects")]
        [SerializeField] private FluffPrefab[] fluffPrefabs = null;

        [Serializable]
        public struct FluffPrefab
        {
            public GameObject prefab;
            public AudioClip sound;
            public float autoDestroyAfterSeconds;
            public Vector3 posOffset;
        }

        private void Start()
        {
            // With a null or empty list nothing spawns and the node stays on the map, since
            // removal happens only inside this branch.
            if (fluffPrefabs != null && fluffPrefabs.Length > 0)
            {
                // Integer Range excludes the upper bound, so every index from 0 to Length-1 can be
                // picked.
                var item = fluffPrefabs[UnityEngine.Random.Range(0, fluffPrefabs.Length)];
                // The offset is applied in world space, and the rotation comes from the prefab,
                // not the node.
                GameObject fluffObj = Instantiate(item.prefab, transform.position + item.posOffset, item.prefab.transform.rotation);

                // A zero or negative lifetime leaves the spawned effect in the scene indefinitely.
                if (fluffObj != null && item.autoDestroyAfterSeconds > 0)
                {
                    Destroy(fluffObj, item.autoDestroyAfterSeconds);
                }
                if (item.sound != null)
                {
                    SoundEngine.Instance.Play3D(item.sound, fluffObj);
                }
                if (Game.IsDebugBuild)
                {
                    Debug.Log("Spawned FLUFF:\n" + fluffObj, fluffObj);
                }

                // Fluffs are disposable and conceptually die after being activated once, so we remove them:
                // Also a fluff blocks a path, and removing it clears it, so we don't have to implement unblocking for them ^^
                AdventureMap.Instance.DeleteMapObject(GetComponent<IdentifiableMapObject>().mapObjectID);
                Destroy(gameObject);
            }
        }

        public override NodeType Type => NodeType.FluffNode;

        public override byte[] SerializeBytes()
        {
            return null;
        }

        public override void DeserializeBytes(byte[] bytes)
        {
        }

        public void UnblockPath()
        {
            // Fluff objects block a path and they are meant to be removed after receiving an interaction
            // that activates their logic.
        }

        public bool BlocksPathUntilActivated()
        {
            return false;
        }
    }
}
