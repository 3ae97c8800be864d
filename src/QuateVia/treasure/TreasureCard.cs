/*
 * Adds a card to the current player's inventory by reading the stored inventory setting, or a new
 * empty one when none is stored, appending the card's prefab ID and writing the setting back.
 */
using QuateVia.player;
using UnityEngine;

namespace QuateVia.treasure
{
    public static class TreasureCard
    {
        /// <summary>
        /// Puts the card into the current player's inventory.
        /// </summary>
        public static void AddCardToPlayerProfile(Card card)
        {
            PlayerProgress progress = PlayerHandler.CurrentPlayer.progress;
            PlayerInventory inventory = progress.GetSetting<PlayerInventory>(ProgressID.playerInventory, null) ?? new PlayerInventory();
            inventory.cardPrefabIDs.Add(card.info.prefabID);
            progress.SetSetting(ProgressID.playerInventory, inventory);
            Debug.Log("Card " + card.info.name + " added to the inventory of " + PlayerHandler.CurrentPlayer.playerName);
        }
    }
}
