using UnityEngine;

namespace QuateVia.adventuremap.serialization
{
    /// <summary>
    /// A script on a saveable map object that saves its own state as bytes with the map.
    /// </summary>
    public abstract class SaveableScript : MonoBehaviour
    {
        /// <summary>
        /// Must return bytes that this type's DeserializeBytes can read back.
        /// </summary>
        public abstract byte[] SerializeBytes();

        public abstract void DeserializeBytes(byte[] bytes);
    }
}
