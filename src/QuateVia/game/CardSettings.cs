using System.Collections.Generic;

namespace QuateVia.game
{
    /// <summary>
    /// Which cards a build offers: the categories and features available and the IDs it leaves out.
    /// </summary>
    public class CardSettings
    {
        /// <summary>
        /// Everything is offered until a build clears flags from these.
        /// </summary>
        public CardCategory availableCardCategories = CardCategory.Every;
        public CardFeature availableCardFeatures = CardFeature.Every;

        /// <summary>
        /// Adding an ID twice is harmless; each lookup scans the list.
        /// </summary>
        private readonly List<int> blacklistedCardIDs = new List<int>();

        public void BlacklistCardIDs(int cardID)
        {
            blacklistedCardIDs.Add(cardID);
        }

        public bool IsBlacklisted(int cardID)
        {
            return blacklistedCardIDs.Contains(cardID);
        }
    }
}
