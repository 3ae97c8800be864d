using UnityEngine;

namespace QuateVia
{
    /// <summary>
    /// The avatar colours, the cards with the AvatarColorUnlock feature; their card objects are made on demand.
    /// </summary>
    public class ColorsMap
    {
        private static ColorsMap _instance;

        public static ColorsMap Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new ColorsMap();
                return _instance;
            }
        }

        public bool ColorExists(int cardID)
        {
            CardInfo info;
            // A colour is a card in CardsMap whose features include AvatarColorUnlock.
            return CardsMap.Instance.TryGetInfo(cardID, out info) && (info.features & CardFeature.AvatarColorUnlock) != 0;
        }

        public Card CreateCardInstance(CardInfo info)
        {
            // An unknown colour only gets a warning, and a card object is still built.
            if (!ColorExists(info.prefabID))
                Debug.LogWarning("No avatar colour with ID " + info.prefabID);
            // A null parent puts the object at the scene root, active and uncached. Each call
            // makes a new object that the caller owns.
            return CardsMap.Build(info, null);
        }
    }
}
