/*
 * Drives the shop end to end on games started through GameTest. The tests cover filtering
 * ShopInventory cards by category, feature, blacklist and whitelist, and how stock grows under the
 * dynamic, level-count and passed-percentage progress types. They also cover buying by clicking
 * cards. OpenShop activates the shop scene and waits 40 frames before reading
 * ShopContents.currentCards, so the lists reflect the loaded scene. The last test restarts the
 * host on the same data folder to check that purchases survive a restart.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.treasure;
using QuateViaHost;
using UnityEngine;
using Xunit;

namespace QuateVia.Tests
{
    public class ShopTests : GameTest
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so the cache reset runs before every test.
        /// </summary>
        public ShopTests()
        {
            // The shop caches the build's filtered cards for the program's life; each test starts another build.
            typeof(ShopInventory).GetField("cachedCards", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        /// <summary>
        /// Read on each use, so it always follows the player of the game started most recently.
        /// </summary>
        private static PlayerProgress Progress
        {
            get { return PlayerHandler.CurrentPlayer.progress; }
        }

        private static List<ShopCard> OpenShop(Game game)
        {
            game.ActivateModule(SceneName.Shop);
            Frames(40);
            return Object.FindObjectOfType<ShopContents>().currentCards;
        }

        /// <summary>
        /// Keeps the cards' order, so array assertions also check the shop's sorting.
        /// </summary>
        private static string[] Names(IEnumerable<ShopCard> cards)
        {
            return cards.Select(c => c.name).ToArray();
        }

        [Fact]
        public void ShopSellsItsCategoriesAndFeaturesLessBlacklistedPlusWhitelistedSorted()
        {
            // GraphoLearn is started so that its own card blacklist applies on top of the shop's
            // lists.
            StartGame(GameID.GraphoLearn);
            ShopInventory shop = new GameObject("MapShop").AddComponent<ShopInventory>();
            shop.categories = CardCategory.MAP | CardCategory.INVENTORY;
            shop.features = CardFeature.Consumable;
            shop.blacklistedCardIDs = new List<int> { 100003 };
            shop.whitelistedCardIDs = new List<int> { 100006, 100002, 371354957, 42 };

            // Colorable cards and other categories are filtered out, Magic Lamp is blacklisted by the shop, the ticket and
            // the sound card by GraphoLearn; the not-for-sale crown is whitelisted back; sorting category before price.
            Assert.Equal(new[] { "Treasure Map", "Compass", "Golden Crown" }, shop.FilteredCards.Select(c => c.name));
            // Whitelisted IDs that match no card are only logged; the rest of the result is built
            // as usual.
            Assert.Contains("Whitelisted card ID 42 was not found", log.ToString());
            Assert.Contains("Whitelisted card ID 371354957 was not found", log.ToString());
        }

        [Fact]
        public void DynamicShopGrowsWithItsProgressAndKeepsItsStock()
        {
            Game game = StartGame(GameID.Ekapeli_Words);
            List<ShopCard> cards = OpenShop(game);
            // A fresh Ekapeli_Words player starts with cards from three categories, none of them
            // flagged as new.
            Assert.Equal(3, cards.Select(c => c.Card.Category).Distinct().Count());
            Assert.DoesNotContain(cards, c => c.IsNewItem);
            string[] stock = Names(cards);

            // With the stored inventory removed, reopening rebuilds exactly the same stock, so the
            // initial selection is reproducible.
            Progress.RemoveSetting(ProgressID.ShopAvailableInventories);
            Assert.Equal(stock, Names(OpenShop(game)));

            // Two advances of the GeneralStore progress add one card: the stock grows from three
            // to four and keeps every old card.
            ShopInventory.AdvanceShopProgress("GeneralStore");
            ShopInventory.AdvanceShopProgress("GeneralStore");
            cards = OpenShop(game);
            Assert.Equal(4, cards.Count);
            Assert.Subset(new HashSet<string>(Names(cards)), new HashSet<string>(stock));
            // Only the added card carries the new flag, and it was not part of the earlier stock.
            ShopCard added = Assert.Single(cards, c => c.IsNewItem);
            Assert.DoesNotContain(added.name, stock);
            Assert.Equal(4, ShopInventory.GetShopAvailableInventory("GeneralStore").Count);

            // Once the player owns a permanent card, the next opening drops it and keeps the
            // remaining cards in the same order.
            ShopCard permanent = cards.First(c => c.Card.info.IsPermanent());
            TreasureCard.AddCardToPlayerProfile(permanent.Card);
            string[] left = Names(cards.Where(c => c != permanent));
            Assert.Equal(left, Names(OpenShop(game)));

            // Prices scale by the Ekapeli_Words multiplier of 0.1 and fractions go up: 25 gives 3,
            // 45 gives 5, and 4 still costs 1.
            Assert.Equal(3, ShopContents.ConvertCardPrice(25));
            Assert.Equal(5, ShopContents.ConvertCardPrice(45));
            Assert.Equal(1, ShopContents.ConvertCardPrice(4));
        }

        [Fact]
        public void ProgressShopUnlocksByPassedLevelCountAgainstTarget()
        {
            Game game = StartGame(GameID.GraphoLearn);
            Assert.Equal(new[] { "Compass", "Magic Lamp", "Letter Stickers" }, Names(OpenShop(game)));

            // Recording 50 and 50 on one practice level reaches the Red Hat's unlock target, and
            // the hat appears in its sorted place.
            PlayerHandler.CurrentPlayer.playedLevels.AddTimes("Practice:Level", 50, 50);
            Assert.Equal(new[] { "Compass", "Magic Lamp", "Red Hat", "Letter Stickers" }, Names(OpenShop(game)));
        }

        [Fact]
        public void ProgressShopByPassedPercentageShowsLockedLastAndDoesNotSellThem()
        {
            Game game = StartGame(GameID.GL_General);
            Progress.ChangeCoinCount(1000);
            List<ShopCard> cards = OpenShop(game);
            // Of ten cards, only the first two are unlocked; locked cards are sorted after all the
            // unlocked ones.
            Assert.Equal(10, cards.Count);
            Assert.Equal(new[] { "Shop Ticket", "Magic Lamp" }, Names(cards.Take(2)));
            Assert.All(cards.Skip(2), c => Assert.True(c.Locked));

            // Clicking a locked card takes no coins and creates no inventory, even when the player
            // has plenty of coins.
            Click(cards.Last().gameObject);
            Assert.Equal(1000, Progress.CoinCount);
            Assert.Null(Progress.GetSetting<PlayerInventory>(ProgressID.playerInventory, null));

            // Scrolled far right, the cards wait under the hidden parent; a reload replaces them all.
            ShopContents contents = Object.FindObjectOfType<ShopContents>();
            Transform hidden = contents.nonVisibleCardsParent.transform;
            // Scrolling the grid far to the left moves all ten cards under the hidden parent;
            // after a reload the total is still ten, so no duplicates appear.
            contents.transform.localPosition = new Vector3(-800f, 0f, 0f);
            contents.ScrollPanelMoved();
            Assert.Equal(10, hidden.childCount);
            contents.Reload();
            Frames(40);
            Assert.Equal(10, contents.transform.childCount + hidden.childCount);

            // Every level is passed once except one that never counts as passed, which keeps the
            // percentage below 100.
            List<GameLevel> levels = new List<GameLevel>();
            GameLevels.Instance.GetLevelList(levels);
            foreach (GameLevel level in levels)
                PlayerHandler.CurrentPlayer.playedLevels.AddTimes(level.FullName, 1, 1);
            // One level never passes: short of 100 %, the dearest card of each category stays locked.
            Assert.Equal(new[] { "Treasure Map", "Special Ruby Blue" }, Names(OpenShop(game).Where(c => c.Locked)));
        }

        [Fact]
        public void ClickingAnAffordableCardBuysItAndPriceTagsFollowTheCoins()
        {
            // A ShopContents that has not yet loaded its cards exists while the coins change, so
            // the coin handler must cope with an empty card list.
            Game game = StartGame(GameID.GraphoLearn);
            // Shop contents that have not loaded their cards yet hear the coins change too.
            GameObject view = new GameObject("View", typeof(RectTransform));
            new GameObject("Grid", typeof(RectTransform)).transform.SetParent(view.transform, false);
            view.transform.GetChild(0).gameObject.AddComponent<ShopContents>();
            Progress.ChangeCoinCount(70);
            Object.Destroy(view);
            List<ShopCard> cards = OpenShop(game);
            // The test relies on the sorted order Compass, Magic Lamp, Letter Stickers.
            ShopCard compass = cards[0], lamp = cards[1], stickers = cards[2];
            Assert.DoesNotContain(cards, c => c.TooExpensive);

            // The lamp costs 20: coins go from 70 to 50, the lamp sells out, and the compass now
            // costs more than 50 while the stickers do not.
            Click(lamp.gameObject);
            Assert.Equal(50, Progress.CoinCount);
            Assert.True(lamp.SoldOut);
            Assert.True(compass.TooExpensive);
            Assert.False(stickers.TooExpensive);

            // Clicking a card the player cannot afford, or one that is sold out, changes nothing.
            Click(compass.gameObject);
            Click(lamp.gameObject);
            Assert.Equal(50, Progress.CoinCount);
            Assert.False(compass.SoldOut);

            // The stickers cost 40, leaving 10 coins. The bought card is removed from
            // currentCards, and the lamp's price of 20 now marks it as too expensive.
            Click(stickers.gameObject);
            Assert.Equal(10, Progress.CoinCount);
            Assert.DoesNotContain(stickers, cards);
            Assert.True(lamp.TooExpensive);
            Frames(1);

            // The host is rebuilt on the same data folder. The saved inventory holds both bought
            // IDs, and on reopening the lamp is offered again while the stickers are not.
            Host.Quit();
            Host.Reset();
            Host.PersistentDataPath = dataFolder;
            Scenes.Register();
            game = StartGame(GameID.GraphoLearn);
            Assert.Equal(new[] { 100003, 100009 }, Progress.GetSetting<PlayerInventory>(ProgressID.playerInventory, null).GetCardPrefabIDsList(true));
            Assert.Equal(new[] { "Compass", "Magic Lamp" }, Names(OpenShop(game)));
        }
    }
}
