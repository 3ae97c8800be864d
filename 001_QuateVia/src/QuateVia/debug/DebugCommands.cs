using UnityEngine;

namespace QuateVia.debug
{
    public class DebugCommands : MonoBehaviour
    {
    }
}
