using System.Collections.Generic;
using System.Linq;
using QuateVia;
using QuateVia.player;
using QuateVia.treasure;
using UnityEngine;

/// <summary>
/// The shop scene: shows the shop chosen on the map (else the scene's own) and sells the cards the player clicks.
/// </summary>
public class ShopScreen : MonoBehaviour
{
    /// <summary>
    /// Read once in Start; null means the scene's defaultInventory is shown.
    /// </summary>
    public static ShopInventory shopInventory;

    [SerializeField] private ShopContents contents;
    [SerializeField] private ShopInventory defaultInventory;

    private void Start()
    {
        contents.inventoryPrefab = shopInventory != null ? shopInventory : defaultInventory;
        // Both listeners are added before Reload so the first card list it reports is already
        // logged and clickable.
        contents.ShopCardsChangedListeners += CardsChanged;
        contents.ShopCardClickedListeners += BuyCard;
        contents.Reload();
    }

    /// <summary>
    /// Leaves the shop for the module it was opened from.
    /// </summary>
    public void Back()
    {
        Game.Instance.ActivateModule(Game.Instance.PreviousModule);
    }

    private void CardsChanged(List<ShopCard> cards)
    {
        Debug.Log("Shop " + contents.InventoryPrefabName + " sells: " + string.Join(", ", cards.Select(c => c.name + " " + c.Price
            + (c.Locked ? " locked" : "") + (c.TooExpensive ? " too expensive" : "") + (c.IsNewItem ? " new" : ""))));
    }

    /// <summary>
    /// Buys the card when it is neither locked nor sold out and the coins cover its price; a permanent card leaves the shop.
    /// </summary>
    private void BuyCard(ShopCard shopCard)
    {
        PlayerProgress progress = PlayerHandler.CurrentPlayer.progress;
        // Every refusal returns before any coins are spent, so a failed click changes nothing.
        if (shopCard.Locked || shopCard.SoldOut || shopCard.Card == null || progress.CoinCount < shopCard.Price)
        {
            Debug.Log("Cannot buy " + shopCard.name + (shopCard.Locked ? ": locked" : shopCard.SoldOut ? ": sold out"
                : ": costs " + shopCard.Price + ", coins " + progress.CoinCount));
            return;
        }
        // The check above guarantees CoinCount is at least Price when this runs.
        progress.ChangeCoinCount(-shopCard.Price);
        TreasureCard.AddCardToPlayerProfile(shopCard.Card);
        // A card that is not permanent stays in the shop marked sold out, so later clicks on it
        // are refused.
        shopCard.SoldOut = true;
        Debug.Log("Bought " + shopCard.name + " for " + shopCard.Price + " coins, " + progress.CoinCount + " left");
        if (shopCard.Card.info.IsPermanent())
        {
            // Removed from currentCards before Destroy so the list never holds a destroyed card.
            contents.currentCards.Remove(shopCard);
            Destroy(shopCard.gameObject);
        }
    }
}
