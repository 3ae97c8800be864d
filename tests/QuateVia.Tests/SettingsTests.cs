/*
 * Checks that GameSettings.LoadSettings sets every settings group for the game ID it is given. The
 * test loads several IDs one after another, and later loads expect shorter listener lists and
 * other values than earlier ones, so each load must replace what the previous one set. Assertions
 * read GameSettings fields, LaunchConfig, Language lookups and, through reflection, the private
 * listener lists of the current PlayerDataProcessor. The last ID has no settings case, so the test
 * also checks the logged error and the fallback values.
 */
using System.Collections.Generic;
using System.Reflection;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.game.Reward;
using QuateVia.levelchooser;
using QuateVia.player.alerts;
using QuateVia.player.stats;
using Xunit;

namespace QuateVia.Tests
{
    public class SettingsTests : GameTest
    {
        /// <summary>
        /// Returns the concrete type names of the listeners in one private list, in list order, so
        /// assertions check both membership and order. A wrong field name makes GetField return
        /// null, and the chained GetValue call then throws.
        /// </summary>
        private static List<string> Listeners(string field)
        {
            object list = typeof(PlayerDataProcessor).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GameSettings.PlayerDataProcessor);
            return ((List<IProcessPlayerData>)list).ConvertAll(l => l.GetType().Name);
        }

        [Fact]
        public void EachGameIDLoadsTheSettingsOfItsCase()
        {
            GameSettings.LoadSettings(GameID.Ekapeli_Words);
            Assert.Equal(GameID.Ekapeli_Words, LaunchConfig.Instance.gameID);
            Assert.Equal(LevelSelectorType.ADVENTURE_MAP, GameSettings.levelSelection.levelSelector);
            Assert.IsType<SpelEttLevelChooser>(GameSettings.levelSelection.levelChooser);
            Assert.False(GameSettings.adventureMapSettings.EnableQuests);
            Assert.Equal(1f, GameSettings.adventureMapSettings.CollectibleGemsMultiplier);
            Assert.Equal(ShopSettings.ProgressType.Dynamic, GameSettings.shopSettings.progressType);
            Assert.Equal(0.1f, GameSettings.shopSettings.shopPriceMultiplier);
            Assert.Equal(ItemCase.Lowercase, GameSettings.textSettings.letterCase);
            Assert.Equal(RewardType.ConstantCoins, GameSettings.rewardSettings.defaultReward);
            Assert.Equal(5, GameSettings.rewardSettings.constantCoinsRewardAmount);
            Assert.False(GameSettings.uiSettings.creditsButtonEnabled);
            Assert.True(GameSettings.logging.sendLogs);
            Assert.True(GameSettings.isEkapeli);
            Assert.Equal(25, GameSettings.generalSettings.letterScreenLetters.Length);
            // Language.Get is asserted alongside the settings, so loading settings is expected to
            // select the text table as well.
            Assert.Equal("Error", Language.Get("playerGroups_error"));
            // Ekapeli_Words registers four backward listeners, including the two alert processors;
            // forward listeners are the two graphs.
            Assert.Equal(new[] { "EkapeliAlkuPlayerStatsProvider", "CurrentPlayerKnowledge", "LetterMistakeAlertProcessor", "ReverseReadingAlertProcessor" }, Listeners("listenersBackWards"));
            Assert.Equal(new[] { "LetterLearnedGraph", "ReadingLevelGraph" }, Listeners("listenersForwards"));

            // The Stories and Emma IDs are checked only for the adventure map ad flag.
            GameSettings.LoadSettings(GameID.Ekapeli_Stories);
            Assert.True(GameSettings.levelSelection.showAdventureMapAd);
            GameSettings.LoadSettings(GameID.Ekapeli_Emma);
            Assert.True(GameSettings.levelSelection.showAdventureMapAd);

            GameSettings.LoadSettings(GameID.GL_General_Groups_and_Mobile);
            Assert.IsType<ReadAllLevelChooser>(GameSettings.levelSelection.levelChooser);
            Assert.True(GameSettings.adventureMapSettings.EnableQuests);
            Assert.Equal(5, GameSettings.adventureMapSettings.RequireLevelsPlayedBeforeQuests);
            // Masking the flag set with one category gives zero when that category is absent; the
            // next line expects the IdealLearn word options to be present instead.
            Assert.Equal(0, (int)(GameSettings.cardSettings.availableCardCategories & CardCategory.WordCardOptions));
            Assert.NotEqual(0, (int)(GameSettings.cardSettings.availableCardCategories & CardCategory.WordCardOptionsIdealLearn));
            Assert.Equal(new[] { "GraphoLearnPlayerStatsProvider" }, Listeners("listenersBackWards"));
            // The cast also checks the provider's type, because any other type throws
            // InvalidCastException here.
            Assert.True(((GraphoLearnPlayerStatsProvider)GameSettings.PlayerStatsProvider).showCorrectPercentageSorting);

            GameSettings.LoadSettings(GameID.GraphoLearn);
            Assert.Equal("Pre-Assessment", ((GeneralDimensionLevelChooser)GameSettings.levelSelection.levelChooser).preAssessmentStreamName);
            Assert.True(GameSettings.cardSettings.IsBlacklisted(371354957));
            Assert.Equal(ShopSettings.ProgressType.PassedLevelCountPercentage, GameSettings.shopSettings.progressType);
            Assert.Equal(50, GameSettings.newPlayerReward.coins);
            Assert.True(GameSettings.onlineSettings.AllowLocalMode);
            Assert.False(GameSettings.onlineSettings.SyncAutomatically);
            Assert.False(GameSettings.onlineSettings.useServers);
            // After the previous load's single listener, GraphoLearn expects five listeners in
            // this exact order.
            Assert.Equal(new[] { "GraphoLearnPlayerStatsProvider", "OverallPercentageAlertProcessor", "LastPlayedAlertProcessor", "LevelTimeAlertProcessor", "DimensionSettings" }, Listeners("listenersBackWards"));

            GameSettings.LoadSettings(GameID.GL_Kirjain_Aanne);
            Assert.Equal(LevelSelectorType.STARS, GameSettings.levelSelection.levelSelector);
            Assert.Equal(ShopSettings.ProgressType.Levels, GameSettings.shopSettings.progressType);
            Assert.Equal(0.1f, GameSettings.soundSettings.DefaultMusicVolume);
            Assert.Equal(180f, GameSettings.researchSettings.limitExtraActivitySeconds);
            Assert.True(GameSettings.researchSettings.automaticProfileExport);

            GameSettings.LoadSettings(GameID.GL_Anna);
            Assert.False(GameSettings.onlineSettings.AllowLocalMode);
            Assert.True(GameSettings.onlineSettings.SyncAutomatically);

            // SanatreeniC has no case: the load logs an error to the captured log and falls back
            // to a list selector, the default chooser, servers on and no stats provider.
            GameSettings.LoadSettings(GameID.SanatreeniC);
            Assert.Contains("[Error] No settings for GameID SanatreeniC", log.ToString());
            Assert.Equal(LevelSelectorType.LIST, GameSettings.levelSelection.levelSelector);
            Assert.IsType<DefaultLevelChooser>(GameSettings.levelSelection.levelChooser);
            Assert.True(GameSettings.onlineSettings.useServers);
            Assert.Null(GameSettings.PlayerStatsProvider);
            Assert.Equal("Luodaan ryhmää...", Language.Get("playerGroups_progressCreateGroup"));
        }
    }
}
