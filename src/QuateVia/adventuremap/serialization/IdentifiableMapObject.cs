using UnityEngine;

namespace QuateVia.adventuremap.serialization
{
    /// <summary>
    /// An object of the map with an ID that is unique in its map.
    /// </summary>
    public class IdentifiableMapObject : MonoBehaviour
    {
        /// <summary>
        /// Unique within its map and looked up with AdventureMap.FindMapObjectByID.
        /// </summary>
        public int mapObjectID;
    }

    /// <summary>
    /// A map object whose scripts' state the map saves and loads.
    /// </summary>
    public class SaveableMapObject : IdentifiableMapObject
    {
        public AdventureMap ParentMap { get; internal set; }

        /// <summary>
        /// ParentMap must be set before registering.
        /// </summary>
        internal virtual void RegisterToMap()
        {
            ParentMap.AddMapObject(this);
        }

        protected virtual void UnregisterFromMap()
        {
            ParentMap.RemoveMapObject(this);
        }

        internal void RemoveFromMap()
        {
            UnregisterFromMap();
        }
    }

    /// <summary>
    /// A map object spawned at run time; the map re-creates it from its prefab when it loads.
    /// </summary>
    public class DynamicMapObject : SaveableMapObject
    {
        public string prefabName;

        public static GameObject InstantiatePrefab(GameObject prefab, AdventureMap map)
        {
            return InstantiatePrefab(prefab, map, map.NewObjectID());
        }

        /// <summary>
        /// id is a fresh map ID, or a saved one when the map re-creates the object. The prefab must
        /// carry DynamicMapObject, or the next lines throw NullReferenceException.
        /// </summary>
        internal static GameObject InstantiatePrefab(GameObject prefab, AdventureMap map, int id)
        {
            GameObject instance = Instantiate(prefab);
            instance.name = prefab.name + " " + id;
            DynamicMapObject dynamic = instance.GetComponent<DynamicMapObject>();
            // prefabName is what the map uses to re-create the object on load.
            dynamic.prefabName = prefab.name;
            dynamic.mapObjectID = id;
            dynamic.ParentMap = map;
            dynamic.RegisterToMap();
            return instance;
        }
    }
}
