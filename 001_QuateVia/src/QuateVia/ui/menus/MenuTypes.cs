using UnityEngine;

namespace QuateVia.ui.menus
{
    // SCAFFOLD
    public class InventoryHandler : MonoBehaviour
    {
        public delegate void CardDelegate(Card card);

        public event CardDelegate CardChangedListeners;
        public event CardDelegate CardActivatedListeners;

        public SelectedCard selectedCard = new SelectedCard();

        public class SelectedCard
        {
            public bool EnableSelecting { get; set; }
        }
    }

    // SCAFFOLD
    public class InventoryActivator : MonoBehaviour
    {
        public event DefaultDelegate InventoryOpenedListeners;
        public event DefaultDelegate InventoryClosedListeners;

        public void CloseInventory()
        {
        }

        public bool FindModuleAvatar()
        {
            return false;
        }
    }

    // SCAFFOLD
    public class OpenMenu : MonoBehaviour
    {
    }

    // SCAFFOLD
    public class ClickOnEsc : MonoBehaviour
    {
    }
}
