using System.Collections.Generic;
using UnityEngine;

namespace QuateVia
{
    /// <summary>
    /// A card object: its info, and for a card that does something when used, the behaviour component beside it.
    /// </summary>
    public class Card : MonoBehaviour
    {
        public CardInfo info;

        public CardCategory Category
        {
            get { return info.cardCategory; }
        }

        public MonoBehaviour CardBehaviour
        {
            get
            {
                List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
                GetComponents(behaviours);
                // This is the first other MonoBehaviour in component order. It is null when Card
                // is alone.
                return behaviours.Find(b => b != this);
            }
        }

        public bool CanUse()
        {
            // A new list is built on every call.
            return CardBehaviour != null;
        }
    }
}
