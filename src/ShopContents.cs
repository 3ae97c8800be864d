/*
 * Builds and shows the card grid of one shop, based on the attached ShopInventory and the player's
 * saved shop state. Reload first picks the cards in GetInventoryCards and then starts a coroutine
 * that instantiates the ShopCard objects and fills them with card data. Cards are filled one per
 * frame or one async load at a time. The coroutine then disables layout components and turns on
 * column-based culling, which ScrollPanelMoved performs. The selection step fills
 * newlyAddedCardIDs, and SetCard later reads it, so Reload must run selection before the
 * coroutine. Coin changes re-tint price tags through ColorizePriceTags.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using QuateVia;
using QuateVia.game;
using QuateVia.player;
using QuateVia.levels;

public class ShopContents : MonoBehaviour
{
    /// <summary>
    /// Prefab IDs added to an already non-empty stored inventory during the latest selection;
    /// SetCard reads it to flag cards as new.
    /// </summary>
    private readonly List<int> newlyAddedCardIDs = new List<int>();

    [SerializeField] private ShopCard m_cardPrefab;
    [System.NonSerialized]
    public ShopInventory inventoryPrefab;

    [SerializeField] private GameObject loadingAnim;

    public AvatarSyncWithScrollBar avatarSync;

    public GameObject nonVisibleCardsParent;
    /// <summary>
    /// RectTransform of this content object; its anchored x position is the scroll offset used for
    /// culling.
    /// </summary>
    private RectTransform itemsrect;
    public List<ShopCard> currentCards { get; private set; }
    
    private HashRandom random;
    
    /// <summary>
    /// Cell width plus horizontal spacing of the grid, filled lazily on first culling pass; zero
    /// means not yet measured.
    /// </summary>
    private float distanceBetweenColumns;
    private float ViewPortRectWidth;
    /// <summary>
    /// Set only at the end of the generation coroutine; until then ScrollPanelMoved does no
    /// culling, so cards are not moved while still being filled.
    /// </summary>
    private bool AllCardsLoaded;

    public event ShopCardsChangedDelegate ShopCardsChangedListeners;
    public event ShopCardClickedDelegate ShopCardClickedListeners;

    /// <summary>
    /// Key used for this shop's saved progress and stored inventory; empty when no inventory is
    /// assigned.
    /// </summary>
    public string InventoryPrefabName
    {
        get => inventoryPrefab != null ? inventoryPrefab.name : String.Empty;
    }
    
    void Awake()
    {
        // Must stay paired with the unsubscribe in OnDestroy, or the player progress would keep
        // calling into a destroyed shop.
        PlayerHandler.CurrentPlayer.progress.CoinCountChangeListener += CoinsChanged;
        itemsrect = GetComponent<RectTransform>();
        // Viewport width is read once here, so later resizing of the parent is not reflected in
        // culling.
        ViewPortRectWidth = ((RectTransform)itemsrect.parent).rect.width;
    }
    void OnDestroy()
    {
        PlayerHandler.CurrentPlayer.progress.CoinCountChangeListener -= CoinsChanged;
    }

    void CoinsChanged(int amount)
    {
        // Cards only exist after the first Reload, so coin changes before that are ignored.
        if (currentCards != null)
            ColorizePriceTags();
    }

    public void Reload()
    {
        List<CardInfo> sellableCards = GetInventoryCards();
        // The coroutine runs on Game.Instance rather than this object, so it keeps going if the
        // shop is destroyed; the coroutine checks self against null for that reason.
        Game.Instance.StartCoroutine(GenerateInventoryCardObjects(this, sellableCards));
    }

    /// <summary>
    /// Returns the ordered card list for the shop. The list comes from one of three paths: every
    /// filtered card, a persisted per-shop inventory that grows with shop progress, or unlocking by
    /// level-completion percentage.
    /// </summary>
    private List<CardInfo> GetInventoryCards()
    {
        // Both masks at -1 mean every category and feature bit is set. In that case the shop shows
        // every filtered card, already sorted by CARD_COMPARER, with no progression or locking.
        if (inventoryPrefab.categories == (CardCategory)(-1) && inventoryPrefab.features == (CardFeature)(-1))
        {
            // Use all cards for this shop
            List<CardInfo> cards = inventoryPrefab.FilteredCards;
            ConvertCardPrices(cards);
            return cards;
        }

        List<CardInfo> allCards = new List<CardInfo>(inventoryPrefab.FilteredNonSortedCards);
        List<CardInfo> cardsForThisShop = new List<CardInfo>();
        newlyAddedCardIDs.Clear();

        if (GameSettings.shopSettings.progressType == ShopSettings.ProgressType.Dynamic)
        {
            string shopName = InventoryPrefabName;
            // Progress is floored at 1, so a shop that never advanced behaves like progress 1.
            int shopProgress = Mathf.Max(1, ShopInventory.GetShopProgress(shopName));
            int shopNameHash = shopName.GetHashCode();
            
            // The generator is seeded from the player ID, shop name hash and progress. The same
            // player at the same progress gets the same random picks.
            if (random == null)
            {
                // Create randomness for this instance of the shop. It needs to be the same between instances
                random = new HashRandom((int)PlayerHandler.CurrentPlayer.playerID, shopNameHash, shopProgress);
            }
            else
            {
                random.Reset(shopNameHash, shopProgress);
            }

            // Sort all (available) cards cost-wise
            allCards.Sort((c1,c2) => c1.price.CompareTo(c2.price));
            ConvertCardPrices(allCards);

            int totalCount = allCards.Count;

            // Target number of shop items, e.g. progress 3 gives 5 items.
            int shopGetsNewItemCount = 2 + shopProgress;

            // A copy of the saved ID list. New picks are appended to it and saved back only when
            // something was added.
            List<int> storedShopInventoryIDs = ShopInventory.GetShopAvailableInventory(shopName);
            List<int> availableShopInventoryIDs = new List<int>(storedShopInventoryIDs.Count);

            foreach (int inventoryID in storedShopInventoryIDs)
            {
                // Stored IDs that no longer exist in either map are dropped from this pass, but
                // they stay in storedShopInventoryIDs.
                if (ColorsMap.Instance.ColorExists(inventoryID) ||
                    CardsMap.CheckIDExists(inventoryID))
                {
                    availableShopInventoryIDs.Add(inventoryID);
                }
            }

            PlayerInventory playerInventory = PlayerHandler.CurrentPlayer.progress.GetSetting<PlayerInventory>(ProgressID.playerInventory, null);

            // IDs of all the items in the player's inventory
            List<int> playerInventoryCardIds = playerInventory != null ? 
                playerInventory.GetCardPrefabIDsList(false) : null;

            // Only used in the debug log; owned permanent items still count toward the target
            // through availableInventorySize.
            int boughtCosmeticsCount = 0;
            int availableInventorySize = availableShopInventoryIDs.Count;

            // Rebuilds the previously offered items in stored order. Permanent cards the player
            // already owns are hidden from the shop but keep their slot.
            foreach (int cardID in availableShopInventoryIDs)
            {
                // Check that this card ID exists in this shops sellable cards 
                // (shop config could have been changed and shouldn't screw up expected shop contents...?)
                
                int cardIndex = allCards.FindIndex(c => c.prefabID == cardID);

                if (cardIndex < 0)
                {
                    Debug.LogWarning("Didn't find shop stored inventory card " + cardID + " from shops sellable cards!?");
                    continue;
                }

                CardInfo card = allCards[cardIndex];

                if (card.IsPermanent()
                    && playerInventoryCardIds != null
                    && playerInventoryCardIds.Contains(card.prefabID))
                {
                    // Skip since we have this! 
                    boughtCosmeticsCount++;
                    continue;
                }

                AddCardUnlessExists(cardsForThisShop, card);
            }
            
            // New items are drawn only when the target exceeds what is stored and some sellable
            // cards are not yet stored. Example: progress 1 needs 3, so with 2 stored, 1 card is
            // added.
            if (shopGetsNewItemCount > availableShopInventoryIDs.Count && availableShopInventoryIDs.Count < totalCount)
            {
                CardCategory[] categories = System.Enum.GetValues(typeof(CardCategory)) as CardCategory[];
                // Only these cards get added to this shop
                Dictionary<CardCategory, List<CardInfo>> remainingCards = new Dictionary<CardCategory, List<CardInfo>>();
                // Every enum value gets a list, so the lookup by card.cardCategory below cannot
                // miss.
                foreach (CardCategory category in categories)
                {
                    remainingCards[category] = new List<CardInfo>();
                }

                // Store them in order based on their cost. shop progress controls which cards we will ever see
                foreach (CardInfo card in allCards)
                {
                    // Exclude what we have stored
                    if (availableShopInventoryIDs.Contains(card.prefabID))
                        continue;

                    // Exclude items in player inventory as well
                    if (card.IsPermanent()
                        && playerInventoryCardIds != null
                        && playerInventoryCardIds.Contains(card.prefabID))
                        continue;
                    
                    // allCards is already sorted by price, so each category list is cheapest
                    // first.
                    remainingCards[card.cardCategory].Add(card);
                }

                List<CardCategory> nonEmptyCategories = new List<CardCategory>();

                // Only categories with candidates take part in the round-robin, so no pass is
                // wasted on empty ones.
                foreach (CardCategory category in categories)
                {
                    if (remainingCards[category].Count > 0)
                    {
                        nonEmptyCategories.Add(category);
                    }
                }

                // Counting starts from the stored count, including hidden owned items, so only the
                // shortfall is filled.
                int itemsAdded = availableInventorySize;
                // Shifts the category that gets the first pick by progress, e.g. with 3 categories
                // and progress 2 the order is 1, 2, 0.
                int catIndex = shopProgress - 1;

                // Each pass picks at most one card per category, rotating, until the target is met
                // or all categories run dry.
                while (itemsAdded < shopGetsNewItemCount)
                {
                    for (int i = 0; i < nonEmptyCategories.Count; i++)
                    {
                        if (itemsAdded >= shopGetsNewItemCount)
                            break;

                        CardCategory cardCategory = nonEmptyCategories[(i + catIndex) % nonEmptyCategories.Count];
                        List<CardInfo> cardsInCategory = remainingCards[cardCategory];
                        
                        // Chance for a very expensive item <- good for variation!
                        if (cardsInCategory.Count > 0)
                        {
                            // Hacky chance measurement
                            bool lotsaMoney = random.Value() <= 0.15f;
                            
                            // An expensive pick draws from roughly the last four entries, the
                            // priciest. A regular pick draws from the low end, which widens with
                            // progress, e.g. progress 3 gives Range(0, 7). For a list of 2, the
                            // expensive range starts at -2; the clamp below brings such values
                            // back into 0..Count-1.
                            int randomIndex = lotsaMoney ? 
                                random.Range(cardsInCategory.Count - 4, cardsInCategory.Count) 
                                : // Low price for something from all available... ugly hax hacks
                                random.Range(0, shopProgress * 2 + 1);

                            // EVEN THEN, make sure its in range of the selection...
                            randomIndex = Mathf.Clamp(randomIndex, 0, cardsInCategory.Count - 1);
                            
                            CardInfo card = cardsInCategory[randomIndex];
                        
                            // Add card to this shops available inventory
                            if (AddCardUnlessExists(cardsForThisShop, card))
                            {
                                ++itemsAdded;
                                // Removing the picked card keeps it from being drawn again and
                                // lets totalLeft reach zero.
                                cardsInCategory.RemoveAt(randomIndex);
                                availableShopInventoryIDs.Add(card.prefabID);

                                // Also add to shops inventory permanently so that it remains even if player leaves without buying it
                                storedShopInventoryIDs.Add(card.prefabID);
                                
                                // On a shop's very first fill nothing was stored before, so no
                                // item is marked as new.
                                if (availableInventorySize > 0)
                                {
                                    newlyAddedCardIDs.Add(card.prefabID);
                                }
                            }
                        }
                    }

                    int totalLeft = 0;

                    foreach (KeyValuePair<CardCategory, List<CardInfo>> pair in remainingCards)
                    {
                        totalLeft += pair.Value.Count;
                    }

                    // Stops the outer loop when every category is exhausted, which also covers the
                    // case of no non-empty categories.
                    if (totalLeft <= 0)
                    {
                        break;
                    }
                }

                if (Game.IsDebugBuild)
                {
                    Debug.Log(
                        $"{cardsForThisShop.Count}/{totalCount} cards, shop progress {shopProgress}, new items needed: {shopGetsNewItemCount}, shop items: {availableShopInventoryIDs.Count} (owned & hidden from shop: {boughtCosmeticsCount})"
                    );
                }

                // The list grew, so the persisted inventory is updated, including any new picks.
                if (availableShopInventoryIDs.Count != availableInventorySize)
                {
                    // Store what was added
                    ShopInventory.StoreShopAvailableInventory(shopName, storedShopInventoryIDs);
                }
            }

            // Newest picks end up first, followed by stored items in reverse stored order.
            cardsForThisShop.Reverse();

            // Every sellable card not already in the list is appended after the shop items;
            // AddCardUnlessExists matches by prefabID, so shop items are not duplicated.
            if (GameSettings.shopSettings.showLockedItems)
            {
                // Add remaining locked items to the end
                for (int i = 0; i < allCards.Count; i++)
                {
                    CardInfo card = allCards[i];
                    card.locked = true;
                    AddCardUnlessExists(cardsForThisShop, card);
                }
            }
        }
        else if (GameSettings.shopSettings.progressType == ShopSettings.ProgressType.PassedLevelsPercentage
                 || GameSettings.shopSettings.progressType == ShopSettings.ProgressType.PassedLevelCountPercentage)
        {
            // Price-ascending order makes the index within a category a price rank, which the
            // unlock fraction below relies on.
            allCards.Sort((c1,c2) => c1.price.CompareTo(c2.price));
            ConvertCardPrices(allCards);
            
            float progress = 0;

            if (GameSettings.shopSettings.progressType == ShopSettings.ProgressType.PassedLevelsPercentage)
            {
                progress = PlayerHandler.CurrentPlayer.playedLevels.GetPassedPercentage(GameLevels.Instance);
            }
            else if (GameSettings.shopSettings.progressType == ShopSettings.ProgressType.PassedLevelCountPercentage)
            {
                progress = Mathf.Min(1, PlayerHandler.CurrentPlayer.playedLevels.GetTimesPassed() / GameSettings.shopSettings.passedLevelsTarget);
            }
            
            // Scales progress so that reaching dynamicLimit unlocks everything; e.g. progress 0.3
            // with a limit of 0.6 gives 0.5.
            float percentage = progress / GameSettings.shopSettings.dynamicLimit;
            int totalCount = allCards.Count;

            if (Game.IsDebugBuild)
            {
                Debug.Log(String.Format("{0} cards, progress {1}, dynamic percentage {2}", totalCount, progress, percentage));
            }
            CardCategory[] categories = System.Enum.GetValues(typeof(CardCategory)) as CardCategory[];
            List<CardInfo> cardsInCategory = new List<CardInfo>();

            foreach (CardCategory category in categories)
            {
                // One buffer is reused for every category, so it must be cleared each time.
                cardsInCategory.Clear();

                for (int i = 0; i < totalCount; i++)
                {
                    CardInfo card = allCards[i];

                    if (card.cardCategory == category)
                    {
                        cardsInCategory.Add(card);
                    }
                }

                int count = cardsInCategory.Count;

                if (count > 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        CardInfo card = cardsInCategory[i];

                        // Index 0, the cheapest card in the category, is never re-evaluated, and
                        // with a single card no division by zero occurs.
                        if (i > 0) // Let them have at least one cosmetic item per category
                        {
                            // Rank from 0 to 1 by price. With 5 cards and percentage 0.5, i = 2
                            // gives 0.5 and stays unlocked, while i = 3 gives 0.75 and is locked.
                            float normalized = (float)i / (count - 1);
                            card.locked = normalized > percentage;
                        }
                        
                        // Later entries are pricier and get a larger normalized rank, so once one
                        // is locked the rest of the category is too and the loop can stop.
                        if (!GameSettings.shopSettings.showLockedItems && card.locked)
                        {
                            break;
                        }
                        
                        AddCardUnlessExists(cardsForThisShop, card);
                    }
                }
            }
            // Final order puts unlocked cards before locked ones, then groups by category, sorting
            // category and price.
            cardsForThisShop.Sort(ShopInventory.CARD_COMPARER);
        }

        return cardsForThisShop;
    }
    
    /// <summary>
    /// Linear duplicate check by prefabID. It returns whether the card was appended so callers can
    /// count real additions.
    /// </summary>
    private bool AddCardUnlessExists(List<CardInfo> cards, CardInfo card)
    {
        for (int i = 0; i < cards.Count; i++)
        {
            if (cards[i].prefabID == card.prefabID)
            {
                return false;
            }
        }
        cards.Add(card);
        return true;
    }

    public static int ConvertCardPrice(int originalPrice)
    {
        // Applies the global price multiplier, rounding halves up and never going below 1. For
        // example, 25 × 1.5 = 37.5 gives 38, and a price of 0 gives 1.
        return Math.Max(1, (int)Math.Round(originalPrice * GameSettings.shopSettings.shopPriceMultiplier, MidpointRounding.AwayFromZero));
    }
    
    public static void ConvertCardPrices(List<CardInfo> cards)
    {
        // Writes each entry back into the list so the list holds the converted price. Calling it
        // twice on the same list would multiply twice.
        int len = cards.Count;
        for (int i = 0; i < len; i++)
        {
            CardInfo card = cards[i];
            card.price = ConvertCardPrice(card.price);
            cards[i] = card;
        }
    }

    /// <summary>
    /// Static coroutine taking self explicitly, because it runs on Game.Instance and must survive
    /// and detect destruction of this object.
    /// </summary>
    private static IEnumerator GenerateInventoryCardObjects(ShopContents self, List<CardInfo> sellableCards)
    {
        self.AllCardsLoaded = false;
        self.loadingAnim.SetActive(true);

        // Gives the loading animation a frame to appear before the instantiation work.
        yield return null;

        // Generate / Update the shops ShopCard components if need be
        if (self.currentCards == null)
        {
            self.currentCards = new List<ShopCard>();
        }

        // Check what the player already owns that we don't need to add to the shop
        List<int> playerInventoryCardIds = null;
        PlayerInventory playerInventory = PlayerHandler.CurrentPlayer.progress.GetSetting<PlayerInventory>(ProgressID.playerInventory, null);
        if (playerInventory != null)
        {
            // Passes true here, whereas selection passes false, so the owned-ID lists used at the
            // two stages may differ.
            playerInventoryCardIds = playerInventory.GetCardPrefabIDsList(true);
        }

        for (int i = 0; i < self.currentCards.Count; i++)
        {
            // Destroy is deferred to the end of the frame. The tracked cards and any other
            // children, including culled cards already parked elsewhere, are cleared before
            // rebuilding.
            Destroy(self.currentCards[i].gameObject);
        }
        self.currentCards.Clear();

        int childCount = self.transform.childCount;

        for (int i = 0; i < childCount; i++)
        {
            Destroy(self.transform.GetChild(i).gameObject);
        }

        for (int i = 0; i < sellableCards.Count; i++)
        {
            CardInfo sellableCard = sellableCards[i];

            if (sellableCard.IsPermanent() && playerInventoryCardIds != null &&
                playerInventoryCardIds.Contains(sellableCard.prefabID))
            {
                // Skip this one!
                sellableCards.RemoveAt(i--);
                continue;
            }

            ShopCard cardObject = Instantiate(self.m_cardPrefab);
            self.currentCards.Add(cardObject);
            cardObject.transform.SetParent(self.transform, false);
            cardObject.transform.localScale = Vector3.one;
            // Marked visible so the first culling pass compares against the parent the card
            // actually has.
            cardObject.visibleNow = true;
        }

        // Waits a frame so the deferred destroys have happened and the new children are in place
        // before avatar sync starts.
        yield return null;

        self.avatarSync.Init();

        for (int i = 0; i < self.currentCards.Count; i++)
        {
            // Unity's overloaded null check is true after the shop object is destroyed, so the
            // coroutine stops instead of touching a dead component.
            if (self == null)
            {
                yield break;
            }

            ShopCard shopCardObject = self.currentCards[i];
            CardInfo sellableCard = sellableCards[i];

            // Color unlocks are built synchronously from the colors map and take one frame each.
            // Other cards are loaded asynchronously, and the callback rechecks self because the
            // shop may be gone by then.
            if ((sellableCard.features & CardFeature.AvatarColorUnlock) == CardFeature.AvatarColorUnlock)
            {
                Card card = ColorsMap.Instance.CreateCardInstance(sellableCard);
                self.SetCard(sellableCard, card, shopCardObject);

                yield return null;
            }
            else
            {
                yield return CardsMap.Instance.GetCardAsync(sellableCard, card =>
                {
                    if (self != null)
                    {                    
                        self.SetCard(sellableCard, card, shopCardObject);
                    }
                });
            }
        }

        if (self == null)
        {
            yield break;
        }

        if (self.ShopCardsChangedListeners != null)
        {
            self.ShopCardsChangedListeners(self.currentCards);
        }

        self.loadingAnim.SetActive(false);

        // Wait until the shop is active so that layout groups etc update
        yield return new WaitUntil(() => self.gameObject.activeInHierarchy);

        // Layout components are turned off after the grid has placed the cards, so the grid no
        // longer repositions children. Only after that is culling enabled and run once for the
        // current scroll position.
        yield return Game.Instance.StartCoroutine(SetLayoutsEnabled(self, false));
        
        self.AllCardsLoaded = true;
        self.ScrollPanelMoved();
    }

    /// <summary>
    /// Copies card data into one ShopCard slot. Exceptions are logged rather than thrown so one bad
    /// card does not stop the rest of the fill loop.
    /// </summary>
    private void SetCard(CardInfo sellableCard, Card card, ShopCard shopCardObject)
    {
        try
        {
            shopCardObject.transform.localScale = Vector3.one;

            shopCardObject.Card = card;
            shopCardObject.name = sellableCard.name;

            shopCardObject.Price = sellableCard.price;
            shopCardObject.Colorable = (sellableCard.features & CardFeature.Colorable) != 0;
            shopCardObject.SoldOut = false;

            int playerCoins = PlayerHandler.CurrentPlayer.progress.CoinCount;
            // Same comparison as ColorizePriceTags, so the tint is right before the first coin
            // change arrives.
            shopCardObject.TooExpensive = playerCoins < shopCardObject.Price;

            shopCardObject.Locked = sellableCard.locked;
            // Depends on newlyAddedCardIDs from the most recent GetInventoryCards call.
            shopCardObject.IsNewItem = newlyAddedCardIDs.Contains(sellableCard.prefabID);

            var robotTestClickable = shopCardObject.gameObject.AddOrGetComponent<TestRobotClickable>();
            // Spreads click probability evenly across all cards currently in the shop.
            robotTestClickable.ClickProbability = 1f / currentCards.Count;
            
            // Remove child objects that are not needed by this card
            shopCardObject.RemoveUnusedChildren(shopCardObject.transform);

            AddClickListener(shopCardObject);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    private void AddClickListener(ShopCard card)
    {
        // Clearing first keeps repeated SetCard calls on the same object from stacking duplicate
        // handlers.
        card.button.onClick.RemoveAllListeners();
        card.button.onClick.AddListener(() =>
        {
            // Clicking a card clears its new flag before subscribers are told.
            card.IsNewItem = false;
            if (ShopCardClickedListeners != null)
            {
                ShopCardClickedListeners(card);
            }
        });
    }

    public void ColorizePriceTags()
    {
        int playerCoins = PlayerHandler.CurrentPlayer.progress.CoinCount;
        for (int i = 0; i < currentCards.Count; i++)
        {
            ShopCard card = currentCards[i];
            // Tints each card by comparing its displayed, already converted price with the current
            // coin count.
            card.TooExpensive = playerCoins < card.Price;
        }
    }

    /// <summary>
    /// Toggles the grid's ContentSizeFitter and GridLayoutGroup and then each card's own layout
    /// parts, with frames between steps. The coroutine expects both components on this object.
    /// </summary>
    private static IEnumerator SetLayoutsEnabled(ShopContents self, bool value)
    {
        // wait a frame for the layout groups to do their magic hopefully spread accross couple of frames...hopefully
        yield return null;

        var gridSizeFitter = self.GetComponent<ContentSizeFitter>();
        // Expects the ContentSizeFitter to be present on this object.
        gridSizeFitter.enabled = value;
        var grid = self.GetComponent<GridLayoutGroup>();
        grid.enabled = value;

        // disable the costumes layout calculations
        for (int i = 0; i < self.currentCards.Count; i++)
        {
            ShopCard card = self.currentCards[i];
            card.SetContentSizeFitterEnabled(value);
        }

        // wait for a frame again in case somehow something changed
        yield return null;

        // traverse through each costume card and disable the components that are not needed if there's no need to update the layout anymore
        for (int i = 0; i < self.currentCards.Count; i++)
        {
            ShopCard card = self.currentCards[i];
            card.SetLayoutsEnabled(value);
        }
    }
    
    /// <summary>
    /// Culls cards outside the visible columns by moving them under nonVisibleCardsParent and moves
    /// them back when they scroll into view. The grid is laid out in columns of two cards.
    /// </summary>
    public void ScrollPanelMoved()
    {
        // For small shops, or before loading finishes, every card stays in place.
        if (currentCards.Count <= 8 || !AllCardsLoaded)
        {
            // Don't bother doing anything for 8 or fewer items...
            return;
        }

        // For some fucking reason Unity has a bug for newly instantiated grid layout group item positions
        // that remain wrong until some other change is perfomed on the grid layout (like updating positions anew...)
        // so this is hax until we find out more..
        float currPos = itemsrect.anchoredPosition.x;
        if (distanceBetweenColumns == 0)
        {
            var grid = this.GetComponent<GridLayoutGroup>();
            distanceBetweenColumns = grid.cellSize.x + grid.spacing.x;
        }
        // For example, cells 200 wide with currPos -450 and viewport 800 give first column 2 and
        // last column 7, so cards 4 to 13 stay visible.
        int firstColumn = (int)(-currPos/distanceBetweenColumns);
        int lastColumn = (int)((-currPos + ViewPortRectWidth)/distanceBetweenColumns) + 1;

        for (int i = 0; i < currentCards.Count; i++)
        {
            // Two cards per column, so index 5 is column 2.
            int cardColumn = (i/2);
            bool visible = cardColumn >= firstColumn && cardColumn < lastColumn;
            ShopCard card = currentCards[i];

            // Only a change of visibility reparents, which avoids hierarchy churn on every scroll
            // event.
            if (card.visibleNow != visible)
            {
                card.visibleNow = visible;
                
                if (visible)
                {
                    card.transform.SetParent(this.transform, false);
                }
                else
                {
                    card.transform.SetParent(nonVisibleCardsParent.transform, false);
                }
            }
        }
    }

    public delegate void ShopCardsChangedDelegate(List<ShopCard> cards);
    public delegate void ShopCardClickedDelegate(ShopCard card);
}
