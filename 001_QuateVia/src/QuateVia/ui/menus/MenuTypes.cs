using UnityEngine;

namespace QuateVia.ui.menus
{
    public class InventoryHandler : MonoBehaviour
    {
    }

    public class InventoryActivator : MonoBehaviour
    {
    }

    public class OpenMenu : MonoBehaviour
    {
    }

    public class ClickOnEsc : MonoBehaviour
    {
    }
}
