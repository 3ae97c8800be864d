using System.Collections.Generic;
using QuateVia.adventuremap;
using QuateVia.player;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace QuateVia.ui.menus
{
    /// <summary>
    /// The inventory: a button per card the player owns (named by the card); clicking one selects it, and the use
    /// button, when the screen allows selecting the card, uses it (a consumable card leaves the inventory).
    /// </summary>
    public class InventoryHandler : MonoBehaviour
    {
        public delegate void CardDelegate(Card card);

        public event CardDelegate CardChangedListeners;
        public event CardDelegate CardActivatedListeners;

        public SelectedCard selectedCard;

        [SerializeField]
        private Transform cardsHolder;
        [SerializeField]
        private Vector2 entrySize = new Vector2(150f, 200f);

        private void OnEnable()
        {
            // Every enable rebuilds the list from the stored inventory. Destroy only happens at
            // the end of the frame, so entries are deactivated first to vanish at once.
            foreach (Transform entry in cardsHolder)
            {
                entry.gameObject.SetActive(false);
                Destroy(entry.gameObject);
            }
            // A missing setting reads as an empty inventory.
            PlayerInventory inventory = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.playerInventory, new PlayerInventory());
            List<string> names = new List<string>();
            foreach (int id in inventory.GetCardPrefabIDsList(true))
            {
                Card card = CardsMap.Instance.GetCard(id);
                // IDs that CardsMap cannot resolve get no entry.
                if (card == null)
                    continue;
                // EmptyBlockingGraphic gives the Button a raycast target without drawing anything.
                GameObject entry = new GameObject(card.info.name, typeof(RectTransform), typeof(EmptyBlockingGraphic), typeof(Button));
                entry.transform.SetParent(cardsHolder, false);
                ((RectTransform)entry.transform).sizeDelta = entrySize;
                // card is a new variable in each iteration, so each button selects its own card.
                entry.GetComponent<Button>().onClick.AddListener(() => SelectCard(card));
                names.Add(card.info.name);
            }
            Debug.Log("Inventory cards: " + string.Join(", ", names));
            // The inventory always opens with nothing selected, and the listeners are told so.
            SelectCard(null);
        }

        private void SelectCard(Card card)
        {
            selectedCard.Card = card;
            if (card != null)
                Debug.Log("Card selected: " + card.info.name);
            if (CardChangedListeners != null)
                CardChangedListeners(card);
        }

        public void UseSelectedCard()
        {
            Card card = selectedCard.Card;
            // Nothing happens with no card, or while the use button is not interactable.
            if (card == null || !selectedCard.EnableSelecting)
                return;
            // Permanent cards stay in the inventory. Any other card has its ID removed and the
            // inventory saved.
            if (!card.info.IsPermanent())
            {
                PlayerProgress progress = PlayerHandler.CurrentPlayer.progress;
                PlayerInventory inventory = progress.GetSetting<PlayerInventory>(ProgressID.playerInventory, null);
                inventory.cardPrefabIDs.Remove(card.info.prefabID);
                progress.SetSetting(ProgressID.playerInventory, inventory);
            }
            Debug.Log("Card used: " + card.info.name);
            // The selection is cleared before CardActivated fires, so those listeners already see
            // no selected card.
            SelectCard(null);
            if (CardActivatedListeners != null)
                CardActivatedListeners(card);
        }
    }

    /// <summary>
    /// The card chosen in the inventory, and its use button, on while the card may be used.
    /// </summary>
    public class SelectedCard : MonoBehaviour
    {
        [SerializeField]
        private Button useButton;

        public Card Card { get; set; }

        /// <summary>
        /// Whether selecting is enabled is the use button's interactable state itself; there is no
        /// separate flag.
        /// </summary>
        public bool EnableSelecting
        {
            get { return useButton.interactable; }
            set { useButton.interactable = value; }
        }
    }

    /// <summary>
    /// The inventory button: opens the inventory over the module and closes it, telling the listeners.
    /// </summary>
    public class InventoryActivator : MonoBehaviour
    {
        public event DefaultDelegate InventoryOpenedListeners;
        public event DefaultDelegate InventoryClosedListeners;

        [SerializeField]
        private GameObject inventory;

        /// <summary>
        /// The avatar of the module the inventory is opened in.
        /// </summary>
        public GameObject Avatar { get; private set; }

        public void OpenInventory()
        {
            // Opening and closing are idempotent, so the listeners fire only on a real change.
            if (inventory.activeSelf)
                return;
            Debug.Log("Inventory opened");
            inventory.SetActive(true);
            if (InventoryOpenedListeners != null)
                InventoryOpenedListeners();
        }

        public void CloseInventory()
        {
            if (!inventory.activeSelf)
                return;
            Debug.Log("Inventory closed");
            inventory.SetActive(false);
            if (InventoryClosedListeners != null)
                InventoryClosedListeners();
        }

        /// <summary>
        /// Avatar becomes null when no AvatarNavigator is in the scene, and the result tells
        /// whether one was found.
        /// </summary>
        public bool FindModuleAvatar()
        {
            AvatarNavigator avatar = FindObjectOfType<AvatarNavigator>();
            Avatar = avatar == null ? null : avatar.gameObject;
            return Avatar != null;
        }
    }

    /// <summary>
    /// A button that enters the menus and shows the menu.
    /// </summary>
    public class OpenMenu : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField]
        private BaseMenu menu;

        public void OnPointerClick(PointerEventData eventData)
        {
            // ClickOnEsc calls this method directly, not through the event system, so this enabled
            // check is what switches the button off.
            if (enabled)
                MenuManager.Instance.EnterMenus(menu);
        }
    }

    /// <summary>
    /// Clicks the button it is on when Escape is pressed, while it is enabled.
    /// </summary>
    public class ClickOnEsc : MonoBehaviour
    {
        private void OnEnable()
        {
            // Subscribed only while enabled, so only enabled buttons react to Escape.
            GInput.OnEscapePressedEvent += Click;
        }

        private void OnDisable()
        {
            GInput.OnEscapePressedEvent -= Click;
        }

        /// <summary>
        /// Calls every click handler on this object with fresh event data, and returns whether
        /// there was any handler.
        /// </summary>
        private bool Click()
        {
            List<IPointerClickHandler> handlers = new List<IPointerClickHandler>();
            GetComponents(handlers);
            foreach (IPointerClickHandler handler in handlers)
                handler.OnPointerClick(new PointerEventData(EventSystem.current));
            return handlers.Count > 0;
        }
    }
}
