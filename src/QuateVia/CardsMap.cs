using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using QuateVia.game;
using UnityEngine;
using Object = UnityEngine.Object;

namespace QuateVia
{
    /// <summary>
    /// The game's cards, a JSON list in Resources/cards/cards.txt. A card's prefab is a card object built from its
    /// info, kept under an inactive root that outlives the scenes.
    /// </summary>
    public class CardsMap
    {
        /// <summary>
        /// IncludeFields is needed because CardInfo uses public fields, not properties. Enums are
        /// read and written by name.
        /// </summary>
        private static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { IncludeFields = true, Converters = { new JsonStringEnumConverter() } };

        private static CardsMap _instance;

        private readonly List<CardInfo> cards;
        private readonly Dictionary<int, Card> prefabs = new Dictionary<int, Card>();
        private readonly GameObject root;

        public static CardsMap Instance
        {
            get
            {
                // Destroying the root counts as null to Unity, so a fresh map reloads the list and
                // rebuilds its prefabs.
                if (_instance == null || _instance.root == null)
                    _instance = new CardsMap();
                return _instance;
            }
        }

        private CardsMap()
        {
            cards = JsonSerializer.Deserialize<List<CardInfo>>(Resources.Load<TextAsset>("cards/cards").text, jsonOptions);
            root = new GameObject("Cards");
            // Under an inactive root, prefabs never run or show. An Instantiate copy without a
            // parent is active, because its own active flag is on.
            root.SetActive(false);
            Object.DontDestroyOnLoad(root);
        }

        public static bool CheckIDExists(int cardID)
        {
            return Instance.cards.Exists(c => c.prefabID == cardID);
        }

        internal bool TryGetInfo(int cardID, out CardInfo info)
        {
            // FindIndex returns the first match, so a duplicated ID resolves to its earliest
            // entry.
            int index = cards.FindIndex(c => c.prefabID == cardID);
            info = index >= 0 ? cards[index] : default(CardInfo);
            return index >= 0;
        }

        /// <summary>
        /// Fills the list with the cards the build's card settings allow: not blacklisted, of an available category,
        /// with no feature that is not available.
        /// </summary>
        public void GetFilteredCardInfoList(ref List<CardInfo> list)
        {
            if (list == null)
                list = new List<CardInfo>();
            list.Clear();
            CardSettings settings = GameSettings.cardSettings;
            foreach (CardInfo card in cards)
            {
                // A feature outside the available set fails the check. For example, Consumable
                // with only Colorable available leaves the Consumable bit in features &
                // ~Colorable.
                if (settings.IsBlacklisted(card.prefabID)
                    || (card.cardCategory & settings.availableCardCategories) == 0
                    || (card.features & ~settings.availableCardFeatures) != 0)
                    continue;
                list.Add(card);
            }
        }

        /// <summary>
        /// The card's prefab, or null for an unknown ID.
        /// </summary>
        public Card GetCard(int cardID)
        {
            Card card;
            // Prefabs are built once per ID and cached for the lifetime of this map.
            if (prefabs.TryGetValue(cardID, out card))
                return card;
            CardInfo info;
            if (!TryGetInfo(cardID, out info))
            {
                Debug.LogWarning("No card with ID " + cardID);
                return null;
            }
            card = Build(info, root.transform);
            prefabs[cardID] = card;
            return card;
        }

        /// <summary>
        /// Loads the card's prefab over a frame and calls back with a new instance of it (null for an unknown ID).
        /// </summary>
        public IEnumerator GetCardAsync(CardInfo info, Action<Card> callback)
        {
            // Waits one frame before building.
            yield return null;
            Card prefab = GetCard(info.prefabID);
            // The callback gets a copy, so changing it leaves the cached prefab alone.
            callback(prefab != null ? Object.Instantiate(prefab) : null);
        }

        internal static Card Build(CardInfo info, Transform parent)
        {
            // The RectTransform lets the card be laid out in UI.
            GameObject cardObject = new GameObject(info.name, typeof(RectTransform));
            // false keeps the local position, rotation and scale instead of preserving world
            // values.
            cardObject.transform.SetParent(parent, false);
            Card card = cardObject.AddComponent<Card>();
            card.info = info;
            if (!string.IsNullOrEmpty(info.behaviour))
                cardObject.AddComponent(Array.Find(typeof(Card).Assembly.GetTypes(), t => t.Name == info.behaviour));
            return card;
        }
    }
}
