using UnityEngine;

namespace QuateVia.debug
{
    // SCAFFOLD
    public class DebugCommands : MonoBehaviour
    {
        public void ToggleFPSMeter()
        {
        }
    }
}
