using UnityEngine;

namespace QuateVia.adventuremap.serialization
{
    public abstract class SaveableScript : MonoBehaviour
    {
        public abstract byte[] SerializeBytes();

        public abstract void DeserializeBytes(byte[] bytes);
    }
}
