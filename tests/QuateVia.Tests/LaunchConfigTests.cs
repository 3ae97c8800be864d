/*
 * Checks that a LaunchConfig resolves its settings from a GameID, once through the instance a
 * started game uses and otherwise by constructing configs directly, and that ServerSettings
 * rebuilds its URL when one of its parts is set.
 */
using Xunit;

namespace QuateVia.Tests
{
    public class LaunchConfigTests : GameTest
    {
        [Fact]
        public void GameStartsWithTheLaunchConfigurationOfItsGameID()
        {
            // StartGame runs Program.Start with this ID, so the shared LaunchConfig.Instance read
            // next is the config the running game chose for it.
            StartGame(GameID.GraphoLearnUK2016_2017);
            LaunchConfig config = LaunchConfig.Instance;

            Assert.Equal(GameID.GraphoLearnUK2016_2017, config.gameID);
            Assert.Equal("GraphoLearn", config.BrandName);
            Assert.Equal("GraphoLearn-English-UK", config.GameName);
            Assert.Equal("GraphoLearn-UK", config.ExecutableName);
            Assert.Equal(LanguageCode.EN, config.Locale);
            Assert.Equal("dd/MM/yyyy", config.ShortDatePattern);
            Assert.Equal("https://auth-c.example:443/authclient", config.AuthServerSettings.ServerURL);
            Assert.Equal("https://log-c.example:443/logclient", config.LogServerSettings.ServerURL);
            Assert.Equal("https://central-server.example:443/error", config.ErrorServerSettings.ServerURL);
            Assert.Equal("https://central-server.example:443/feedback", config.FeedbackServerSettings.ServerURL);
        }

        [Fact]
        public void DataFolderFallsBackToGameServerThenDefault()
        {
            // The three IDs are expected to give three different folder names; the test name gives
            // the order of sources behind them: a data folder, then the game server, then a
            // default.
            Assert.Equal("data-n.example", new LaunchConfig(GameID.QuateViaNorwegian).DataFolderName);
            Assert.Equal("game-g.example", new LaunchConfig(GameID.MoniLukuFi).DataFolderName);
            Assert.Equal(LanguageCode.FI, new LaunchConfig(GameID.MoniLukuFi).Locale);
            Assert.Equal("central-server.example", new LaunchConfig(GameID.ReadAll).DataFolderName);
            Assert.True(new LaunchConfig(GameID.ReadAll).UseCommonStorage);
            Assert.Equal("Sanatreeni D", new LaunchConfig(GameID.SanatreeniD).GameName);
        }

        [Fact]
        public void ServerUrlIsRecomposedWhenAPartChanges()
        {
            // These settings come from a newly constructed config rather than a running game, so
            // no StartGame is needed here.
            ServerSettings settings = new LaunchConfig(GameID.EkapeliAlku).GameServerSettings;
            Assert.False(settings.isLocalTestServer);

            settings.ServerProtocol = "http";
            settings.ServerName = "localhost";
            settings.ServerPort = 8080;
            settings.ServerPath = "games";

            Assert.Equal("http://localhost:8080/games", settings.ServerURL);
            Assert.True(settings.isLocalTestServer);
        }
    }
}
