/*
 * Defines which cards a shop can sell and stores each shop's per-player progress and offered-item
 * list. The card list is read once from CardsMap into a static cache shared by all shops. The list
 * is then filtered by this shop's category and feature masks. Blacklisted IDs are removed and
 * whitelisted IDs are added back, and optionally the list is sorted with CardComparer. Static
 * helpers read and write the shop progress counter and the stored inventory IDs in player
 * progress, keyed by shop name.
 */
using System;
using System.Collections.Generic;
using QuateVia;
using QuateVia.game;
using QuateVia.player;
using UnityEngine;

public class ShopInventory : MonoBehaviour
{

    [Tooltip("Blacklist card IDs to exclude them from the shop, no matter what settings.")]
    public List<int> blacklistedCardIDs;

    [Tooltip("Whitelist card IDs to include them in the shop, no matter what settings.")]
    public List<int> whitelistedCardIDs;

    /// <summary>
    /// Bit masks; the default -1 sets every bit, and ShopContents treats both at -1 as "sell
    /// everything without progression".
    /// </summary>
    public CardCategory categories = (CardCategory)(-1);
    public CardFeature features = (CardFeature)(-1); // -1 is all 1s

    public static readonly CardComparer CARD_COMPARER = new CardComparer();

    /// <summary>
    /// Filled on the first GatherCards call by any instance and reused by every shop afterwards.
    /// </summary>
    private static List<CardInfo> cachedCards;

    public List<CardInfo> FilteredCards
    {
        get { return GatherCards(); }
    }
    
    public List<CardInfo> FilteredNonSortedCards => GatherCards(false);

    /// <summary>
    /// Filtering and sorting build new lists, so callers may modify the result without touching the
    /// shared cache.
    /// </summary>
    private List<CardInfo> GatherCards(bool sort = true)
    {
        bool cache = true; // Can't disable when Resources.Reload won't be needed...
        List<CardInfo> cached = cachedCards;

        if (cached == null)
        {
            CardsMap.Instance.GetFilteredCardInfoList(ref cached);

            if (cache)
            {
                cachedCards = cached;
            }
        }

        List<CardInfo> list = FilterCards(cached);

        if (sort)
        {
            list = SortCards(list);
        }

        return list;
    }

    public class CardComparer : IComparer<CardInfo>
    {
        /// <summary>
        /// Orders unlocked cards before locked ones, then by card category, then sorting category,
        /// then price ascending.
        /// </summary>
        public int Compare(CardInfo card1, CardInfo card2)
        {
            // unlocked items are first
            if (!card1.locked && card2.locked)
            {
                return -1;
            }

            if (card1.locked && !card2.locked)
            {
                return 1;
            }
            
            // order by card-category and sort category and then by price
            if (card1.cardCategory == card2.cardCategory)
            {
                if (card1.sortingCategory == card2.sortingCategory)
                {
                    return card1.price.CompareTo(card2.price);
                }
                return card1.sortingCategory.CompareTo(card2.sortingCategory);
            }
            
            return card1.cardCategory.CompareTo(card2.cardCategory);
        }
    }

    /// <summary>
    /// Returns a filtered copy. A card stays if its category shares at least one bit with the
    /// category mask, shares at least one feature bit with the feature mask, and is not marked
    /// NotForSale.
    /// </summary>
    public static List<CardInfo> ApplyCardFilters(List<CardInfo> cards, CardCategory categories, CardFeature features)
    {
        List<CardInfo> list = new List<CardInfo>(cards);

        // remove all items that are in wrong category
        list.RemoveAll(c => ((c.cardCategory & categories) == 0));
        
        // if no items passes the category filter, return an empty list!
        if (list.Count > 0)
        {
            // remove all items that don't have desired features
            list.RemoveAll(c => (c.features & features) == 0 || (c.features & CardFeature.NotForSale) == CardFeature.NotForSale);
        }

        return list;
    }
    
    /// <summary>
    /// Blacklist removal runs before whitelist additions, so an ID on both lists ends up in the
    /// shop.
    /// </summary>
    private List<CardInfo> FilterCards(List<CardInfo> cards)
    {
        List<CardInfo> list = ApplyCardFilters(cards, categories, features);

        // Blacklist IDs to exclude them from the shop
        if (blacklistedCardIDs != null && blacklistedCardIDs.Count > 0)
        {
            // Iterates backwards so removals do not shift the indices still to be visited.
            for (int i = list.Count - 1; i >= 0; i--)
            {
                if (blacklistedCardIDs.Contains(list[i].prefabID))
                {
                    list.RemoveAt(i);
                }
            }
        }

        // Let's add cards to the shop that were not originally filtered
        if (whitelistedCardIDs != null && whitelistedCardIDs.Count > 0)
        {
            for (int i = 0; i < whitelistedCardIDs.Count; i++)
            {
                int cardID = whitelistedCardIDs[i];

                // Searches the unfiltered list, so whitelisted cards skip category, feature,
                // NotForSale and blacklist rules. List.Find returns the default value on no match,
                // which the prefabID comparison detects.
                CardInfo cardToWhitelist = cards.Find(c => c.prefabID == cardID);

                // Do not add already added cards
                if (cardToWhitelist.prefabID == cardID)
                {
                    if (list.Contains(cardToWhitelist))
                        continue;

                    list.Add(cardToWhitelist);
                }
                else
                {
                    Debug.LogWarning("Whitelisted card ID " + cardID + " was not found in CardsMap!");
                }
            }
        }

        return list;
    }

    private List<CardInfo> SortCards(List<CardInfo> cards)
    {
        List<CardInfo> list = new List<CardInfo>(cards);
        list.Sort(CARD_COMPARER);
        return list;
    }

    /// <summary>
    /// Increments the saved progress for this shop, starting at 1 for a shop with no entry, and
    /// returns the new value.
    /// </summary>
    public static int AdvanceShopProgress(string shopName)
    {
        PlayerProgress actualProgress = PlayerHandler.CurrentPlayer.progress;
        Dictionary<string, int> dict = actualProgress.GetSetting<Dictionary<string, int>>(ProgressID.shopProgressData, new Dictionary<string, int>());
        
        int newProgress = 0;
        if (dict.ContainsKey(shopName))
        {
            newProgress = dict[shopName] + 1;
        }
        else
        {
            newProgress = 1;
        }
        dict[shopName] = newProgress;
        actualProgress.SetSetting(ProgressID.shopProgressData, dict, DataChangeImportance.Normal);

        if (Game.IsDebugBuild)
        {
            Debug.Log(" - Advanced shop progress for " + shopName + " TO " + newProgress);
        }

        return newProgress;
    }

    /// <summary>
    /// Returns 0 for a shop with no saved progress.
    /// </summary>
    public static int GetShopProgress(string shopName)
    {
        PlayerProgress actualProgress = PlayerHandler.CurrentPlayer.progress;
        Dictionary<string, int> dict = actualProgress.GetSetting<Dictionary<string, int>>(ProgressID.shopProgressData, new Dictionary<string, int>());
        
        if (dict.ContainsKey(shopName))
        {
            return dict[shopName];
        }
        return 0;
    }

    public static List<int> GetShopAvailableInventory(string shopName)
    {
        var availableShopInventories = PlayerHandler.CurrentPlayer.progress.GetSetting<Dictionary<string, List<int>>>(ProgressID.ShopAvailableInventories, new Dictionary<string, List<int>>());

        if (availableShopInventories.TryGetValue(shopName, out var items))
        {
            if (Game.IsDebugBuild)
            {
                Debug.Log("LOAD: Shop " + shopName + " has " + items.Count + " items available.");
            }

            // Returns a copy, so the caller's edits are not written until
            // StoreShopAvailableInventory is called.
            return new List<int>(items);
        }

        return new List<int>();
    }
    
    public static void StoreShopAvailableInventory(string shopName, List<int> inventory)
    {
        var availableShopInventories = PlayerHandler.CurrentPlayer.progress.GetSetting<Dictionary<string, List<int>>>(ProgressID.ShopAvailableInventories, new Dictionary<string, List<int>>());

        // Replaces this shop's whole ID list before saving it back into player progress.
        availableShopInventories[shopName] = inventory;

        if (Game.IsDebugBuild)
        {
            Debug.Log("STORE: Shop " + shopName + " now has " + inventory.Count + " items available.");
        }

        PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.ShopAvailableInventories, availableShopInventories, DataChangeImportance.Normal);
    }
}
