using QuateVia.adventuremap.serialization;
using QuateVia.sound;
using System;
using UnityEngine;

namespace QuateVia.adventuremap
{
    /// <summary>
    /// Dummy logic that can be attached to DynamicMapObjects.
    /// If this exists without a logic attached, it might cause confusion.
    /// </summary>
    [DisallowMultipleComponent]
    public class DummyNode : MapNodeState
    {
        [Header("Dummy node (should not be used)")]
        public bool destroyAfterActivation = true;

        public override NodeType Type => NodeType.DummyNode;

        /// <summary>
        /// With destroyAfterActivation set, removes this object's entry from its map by ID and then
        /// destroys it. A SaveableMapObject is required on the same object.
        /// </summary>
        public override void OnActivate()
        {
            base.OnActivate();

            print("DUMMY NODE ACTIVATED!");
            if (destroyAfterActivation)
            {
                var mapObject = GetComponent<SaveableMapObject>();
                mapObject.ParentMap.DeleteMapObject(mapObject.mapObjectID);
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// There is no state: saving returns null and loading ignores its input.
        /// </summary>
        public override byte[] SerializeBytes()
        {
            return null;
        }

        public override void DeserializeBytes(byte[] bytes)
        {
        }
    }
}
