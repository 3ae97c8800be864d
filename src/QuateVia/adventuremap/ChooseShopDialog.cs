/*
 * Handles the shop-choice dialog. OpenShop takes the inventory from the pressed button's
 * ShopButton, advances that shop's progress, and saves and switches to the shop scene at the
 * avatar's position. CancelShop gives the shop ticket card back to the player and re-enables map
 * input. Both hide the dialog, except that OpenShop's early returns leave it open.
 */
using UnityEngine;
using UnityEngine.UI;
using QuateVia.treasure;
using QuateVia.game;

namespace QuateVia.adventuremap {
public class ChooseShopDialog : MonoBehaviour {
    /// <summary>
    /// Card id used for the shop ticket that CancelShop returns to the player.
    /// </summary>
    public const int SHOP_CARD_ID = 371354957;
    
	public void OpenShop(GameObject shopButton) {
        if(AdventureMapLevelSelector.HasInstance) {
            ShopButton buttonComponent = shopButton.GetComponent<ShopButton>();
            if(buttonComponent == null) {
                Debug.LogError("No ShopButton-component on " + shopButton);
                return;
            }
            // Assigned before the null check, so a missing inventory also clears the screen's
            // inventory.
            ShopScreen.shopInventory = buttonComponent.shopInventoryPrefab;
            if(buttonComponent.shopInventoryPrefab == null) {
                Debug.LogWarning("Shop inventory not set for " + shopButton, shopButton);
                return;
            }

            ShopInventory.AdvanceShopProgress(buttonComponent.shopInventoryPrefab.name);
            // The avatar's current position is passed along with the save.
            AdventureMapLevelSelector.Instance.SaveAndChangeScene(SceneName.Shop, true, AvatarNavigator.Instance.transform.position);
        }
		gameObject.SetActive (false);	
	}
    
	public void CancelShop() {
        Card shopTicket = CardsMap.Instance.GetCard(SHOP_CARD_ID);

        TreasureCard.AddCardToPlayerProfile(shopTicket);
        gameObject.SetActive(false);
        AdventureMapLevelSelector.Instance.EnableInputs = true;
    }
}
}
