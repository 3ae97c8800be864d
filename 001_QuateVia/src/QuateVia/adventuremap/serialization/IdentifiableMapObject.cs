using UnityEngine;

namespace QuateVia.adventuremap.serialization
{
    public class IdentifiableMapObject : MonoBehaviour
    {
        public int mapObjectID;
    }

    public class SaveableMapObject : IdentifiableMapObject
    {
        public AdventureMap ParentMap { get; internal set; }

        internal virtual void RegisterToMap()
        {
        }

        protected virtual void UnregisterFromMap()
        {
        }
    }

    public class DynamicMapObject : SaveableMapObject
    {
        public static GameObject InstantiatePrefab(GameObject prefab, AdventureMap map)
        {
            return null;
        }
    }
}
