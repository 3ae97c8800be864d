using UnityEngine;

namespace QuateVia.levelselector.map
{
    public class RadialLevelMenu : MonoBehaviour
    {
    }

    public class MapCard : MonoBehaviour
    {
    }

    public class BaseMapCardBehaviour : MonoBehaviour
    {
    }

    public class ZoomFill : MonoBehaviour
    {
    }

    public static class MapScreen
    {
    }
}
