namespace QuateVia
{
    /// <summary>
    /// A card as the cards list describes it; a copy carries a shop's converted price and lock.
    /// </summary>
    public struct CardInfo
    {
        /// <summary>
        /// CardsMap looks cards up by this ID. With duplicates, the first entry in the list wins.
        /// </summary>
        public int prefabID;
        public string name;
        public int price;
        public CardCategory cardCategory;
        public int sortingCategory;
        public CardFeature features;
        public bool locked;
        public string behaviour;

        /// <summary>
        /// Kept once owned; consumable cards are used up.
        /// </summary>
        public bool IsPermanent()
        {
            // Only the Consumable bit matters. Any other features leave the card permanent.
            return (features & CardFeature.Consumable) == 0;
        }
    }
}
