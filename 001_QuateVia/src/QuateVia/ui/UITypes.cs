using UnityEngine;

namespace QuateVia.ui
{
    public class EmptyBlockingGraphic : MonoBehaviour
    {
    }

    public static class GUIHandler
    {
    }
}
