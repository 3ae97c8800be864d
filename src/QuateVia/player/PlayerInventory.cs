using System.Collections.Generic;
using System.Linq;

namespace QuateVia.player
{
    /// <summary>
    /// The cards a player owns, one ID per card, kept in the player's progress under ProgressID.playerInventory.
    /// </summary>
    public class PlayerInventory
    {
        public List<int> cardPrefabIDs = new List<int>();

        public List<int> GetCardPrefabIDsList(bool unique)
        {
            // Both branches return a new list, so changing it leaves the inventory unchanged.
            return unique ? cardPrefabIDs.Distinct().ToList() : new List<int>(cardPrefabIDs);
        }
    }
}
