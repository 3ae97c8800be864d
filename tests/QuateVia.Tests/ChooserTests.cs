/*
 * Tests which level each level chooser hands out next for the current player, calling
 * FindNextPlayLevels with a GenericModuleChooser. Each test calls StartGame first, builds a
 * history with Played or with mini logs, and then checks the FullName of the levels returned.
 * Assigning a new PlayedLevels to the player wipes that history between scenarios, and ReadAll
 * reloads the GL_General_Groups_and_Mobile settings and returns the chooser they hold.
 */
using System;
using System.Collections.Generic;
using QuateVia.Analysis;
using QuateVia.game;
using QuateVia.levelchooser;
using QuateVia.levels;
using QuateVia.levelselector;
using QuateVia.player;
using QuateVia.Protobuf.Logging;
using Xunit;

namespace QuateVia.Tests
{
    public class ChooserTests : GameTest
    {
        private static Player Player
        {
            get { return PlayerHandler.CurrentPlayer; }
        }

        /// <summary>
        /// Asks for one level with a null restriction and requires that the level was given a
        /// module other than GameModule.None before its full name is returned.
        /// </summary>
        private static string Next(LevelChooser chooser)
        {
            List<GameLevel> levels = chooser.FindNextPlayLevels(1, new GenericModuleChooser(), null);
            Assert.NotEqual(GameModule.None, levels[0].settings.moduleSettings.gameModule);
            return levels[0].FullName;
        }

        /// <summary>
        /// Records one play with correct as its score, stamped ago milliseconds before now, then
        /// calls AddTimes with 1 and 1; ago 60000 dates the play one minute back, and the default 0
        /// dates it now.
        /// </summary>
        private static void Played(string level, int correct, long ago = 0)
        {
            Player.playedLevels.LevelPlayed(level, (short)correct, 1, DateTime.UtcNow.UnixTimeStampMilliSeconds() - ago);
            Player.playedLevels.AddTimes(level, 1, 1);
        }

        [Fact]
        public void MonilukutaitoReplaysAPassedLevelOnlyAfterSixHoursOrAReset()
        {
            StartGame(GameID.GL_Monilukutaito_V1);
            MonilukutaitoLevelChooser chooser = (MonilukutaitoLevelChooser)GameSettings.levelSelection.levelChooser;
            // After a play one minute old with 5 correct, the chooser moves on to the next
            // pretest; after Reset, the same chooser offers the first pretest again.
            Played("Pretest:Sanojen tunnistustehtävä", 5, 60000);
            Assert.Equal("Pretest:Luksu 1", Next(chooser));
            chooser.Reset();
            Assert.Equal("Pretest:Sanojen tunnistustehtävä", Next(chooser));

            Player.playedLevels = new PlayedLevels(Player.playerID);
            // 7 * 3600 * 1000 = 25,200,000 ms, which is seven hours, so with a fresh history and a
            // new chooser the passed level comes back without any Reset.
            Played("Pretest:Sanojen tunnistustehtävä", 5, 7 * 3600 * 1000);
            Assert.Equal("Pretest:Sanojen tunnistustehtävä", Next(new MonilukutaitoLevelChooser()));
        }

        private static LevelChooser ReadAll()
        {
            GameSettings.LoadSettings(GameID.GL_General_Groups_and_Mobile);
            return GameSettings.levelSelection.levelChooser;
        }

        [Fact]
        public void ReadAllRunsThePretestsIntoTheStreamTheirResultsLeadTo()
        {
            StartGame(GameID.GraphoLearn);
            Assert.Equal("Pretest:Sanojen tunnistustehtävä", Next(ReadAll()));
            LevelChooser chooser = ReadAll();

            // With scores of 40 and 60 in the first two pretests, the chooser kept above gives the
            // writing pretest next.
            Played("Pretest:Sanojen tunnistustehtävä", 40);
            Played("Pretest:Luksu 1", 60);
            Assert.Equal("Pretest:Kirjoitustehtävä 1", Next(chooser));
            Played("Pretest:Kirjoitustehtävä 1", 20);
            // When two levels are asked for at once, both are the same stream level and differ
            // only in their module. The stored level has GameModule.None, so the modules exist
            // only on the returned levels.
            List<GameLevel> generic = chooser.FindNextPlayLevels(2, new GenericModuleChooser(), null);
            Assert.Equal(new[] { "Stream 10:Lukeminen 1", "Stream 10:Lukeminen 1" }, generic.ConvertAll(l => l.FullName));
            Assert.NotEqual(generic[0].settings.moduleSettings.gameModule, generic[1].settings.moduleSettings.gameModule);
            Assert.Equal(GameModule.None, GameLevels.Instance.GetLevel("Stream 10:Lukeminen 1").settings.moduleSettings.gameModule);

            Player.playedLevels = new PlayedLevels(Player.playerID);
            Played("Pretest:Sanojen tunnistustehtävä", 40);
            Played("Pretest:Luksu 1", 5);
            Played("Pretest:Kirjoitustehtävä 1", 10);
            Played("Stream 5:Sanat 1", 4);
            Assert.Equal("Stream 5:Sanat 3", Next(ReadAll()));

            Player.playedLevels = new PlayedLevels(Player.playerID);
            Played("Pretest:Sanojen tunnistustehtävä", 1);
            Played("Pretest:Luksu 1", 1);
            // This pretest gets times through AddTimes but no LevelPlayed result. Together with
            // the two scores of 1, this sends the player to the PretestExtra level.
            Player.playedLevels.AddTimes("Pretest:Kirjoitustehtävä 1", 1, 0);
            Assert.Equal("PretestExtra:Fonologinen tietoisuus 1", Next(ReadAll()));
            Played("PretestExtra:Fonologinen tietoisuus 1", 2);
            Assert.Equal("Stream 0:Kirjaimet 1", Next(ReadAll()));

            foreach (string level in new[] { "Stream 0:Kirjaimet 1", "Stream 0:Kirjaimet 2", "Stream 1:Tavut 1", "Stream 1:Muisti 1", "Stream 5:Sanat 1", "Stream 5:Sanat 3", "Stream 10:Lukeminen 1", "Stream 10:Lukeminen 2", "Practice:Letters 1", "Practice:Letters 2", "Practice:Letters 3" })
                Played(level, 4);
            Assert.Equal("Words:Words 1", Next(ReadAll()));
        }

        [Fact]
        public void SanatreeniForcesWritingLevelsAfterTwoSlowNonWritingLevels()
        {
            StartGame(GameID.GraphoLearn);
            SanatreeniLevelChooser chooser = new SanatreeniLevelChooser("Practice", "Words", "Fluency", "DurationPractice");
            // Each mini log runs from 0 to endDate, so 30 * 60000 is a 30-minute level. One such
            // Practice log, and then one Writing log, still leave Practice:Letters 1 as the next
            // level.
            Player.MiniLogs.AddMiniLog(new ProtoMiniLog { levelName = "Practice:Letters 1", startDate = 0, endDate = 30 * 60000 });
            Assert.Equal("Practice:Letters 1", Next(chooser));
            Player.MiniLogs.AddMiniLog(new ProtoMiniLog { levelName = "Words:Writing 1", startDate = 0, endDate = 30 * 60000 });
            Assert.Equal("Practice:Letters 1", Next(chooser));
            Player.MiniLogs.AddMiniLog(new ProtoMiniLog { levelName = "Words:Words 1", startDate = 0, endDate = 25 * 60000 });
            Player.MiniLogs.AddMiniLog(new ProtoMiniLog { levelName = "Practice:Letters 2", startDate = 0, endDate = 21 * 60000 });
            // After two non-writing logs in a row, of 25 and 21 minutes, the chooser gives
            // Words:Writing 1, even when the restriction names only Words:Words 9.
            Assert.Equal(new[] { "Words:Writing 1" }, chooser.FindNextPlayLevels(1, new GenericModuleChooser(), null).ConvertAll(l => l.FullName));
            Assert.Equal(new[] { "Words:Writing 1" }, chooser.FindNextPlayLevels(1, new GenericModuleChooser(), new[] { "Words:Words 9" }).ConvertAll(l => l.FullName));
        }

        [Fact]
        public void SpelEttMixesWordLevelsInAsThePlayerKnowsTheLetters()
        {
            StartGame(GameID.Ekapeli_Emma);
            GameSettings.LoadSettings(GameID.Ekapeli_Words);
            LevelChooser chooser = GameSettings.levelSelection.levelChooser;

            List<GameLevel> levels = chooser.FindNextPlayLevels(3, new GenericModuleChooser(), null);
            Assert.Equal(3, levels.Count);
            Assert.All(levels, l => Assert.Equal("letters", l.StreamName));
            Assert.All(levels, l => Assert.NotEqual(GameModule.None, l.settings.moduleSettings.gameModule));

            // Knowledge 4 for every letter-screen letter, keyed in lower case, shifts the mix to
            // one letters level and two words levels.
            foreach (string letter in GameSettings.generalSettings.letterScreenLetters)
                PlayerKnowledge.SetItemKnowledge(letter.ToLowerInvariant(), 4f);
            levels = chooser.FindNextPlayLevels(3, new GenericModuleChooser(), null);
            Assert.Equal(1, levels.FindAll(l => l.StreamName == "letters").Count);
            Assert.Equal(2, levels.FindAll(l => l.StreamName == "words").Count);

            string[] restrict = { "letters:letter s", "words:word talo" };
            // A restriction of two names gives only those two levels although three are asked for.
            // They are sorted ordinally because their order is not checked.
            levels = chooser.FindNextPlayLevels(3, new GenericModuleChooser(), restrict);
            levels.Sort((a, b) => string.CompareOrdinal(a.FullName, b.FullName));
            Assert.Equal(restrict, levels.ConvertAll(l => l.FullName));
            Assert.Equal(new[] { "words:word talo" }, chooser.FindNextPlayLevels(3, new GenericModuleChooser(), new[] { "words:word talo" }).ConvertAll(l => l.FullName));
        }
    }
}
