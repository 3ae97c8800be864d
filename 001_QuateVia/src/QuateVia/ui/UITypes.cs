using UnityEngine.UI;

namespace QuateVia.ui
{
    // SCAFFOLD
    public class EmptyBlockingGraphic : Graphic
    {
    }

    // SCAFFOLD
    public static class GUIHandler
    {
        public static bool DisabledUIObjects { get; set; }
    }
}
