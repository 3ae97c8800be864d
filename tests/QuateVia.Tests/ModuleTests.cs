/*
 * Checks module switching in Ekapeli through the host's scene registry. Activating a registered
 * module loads its scene within two frames. The ended event fires while the old name is still
 * current, and then the started event fires with the new name. An unregistered module logs an
 * error and leaves the current scene and the loading flag as they were.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace QuateVia.Tests
{
    public class ModuleTests : GameTest
    {
        [Fact]
        public void ActivatingAModuleLoadsItsSceneAndRaisesEndedThenStarted()
        {
            Host.RegisterScene("Shop", () => new GameObject("Counter"));
            Ekapeli game = StartGame();
            Assert.Equal(SceneName.PlayerSelection, game.CurrentSceneName);
            List<string> heard = new List<string>();
            // The ended handler reads CurrentSceneName when it runs, so "ended PlayerSelection"
            // shows that it fires before the name changes.
            game.SceneEndedEvent += () => heard.Add("ended " + game.CurrentSceneName);
            game.SceneStartedEvent += name => heard.Add("started " + name);

            game.ActivateModule(SceneName.Shop);
            Assert.True(game.IsLoadingNextModule);
            Frames(2);

            Assert.Equal(new[] { "ended PlayerSelection", "started Shop" }, heard);
            Assert.Equal(SceneName.Shop, game.CurrentSceneName);
            Assert.Equal(SceneName.PlayerSelection, game.PreviousModule);
            Assert.True(game.CurrentModuleIs(SceneName.Shop));
            // Stone comes with the player selection scene and Counter with the registered Shop
            // scene; the persistent object keeps its TouchHandler across the switch.
            Assert.Null(GameObject.Find("Stone"));
            Assert.NotNull(GameObject.Find("Counter"));
            Assert.NotNull(Game.PersistentObject.GetComponent<TouchHandler>());
        }

        [Fact]
        public void ModuleWithoutSceneIsReportedAndCurrentOneStays()
        {
            Ekapeli game = StartGame();
            game.ActivateModule(SceneName.PlayerCreation);
            Frames(2);

            Assert.Contains("[Error] Scene 'PlayerCreation' couldn't be loaded", log.ToString());
            Assert.Equal(SceneName.PlayerSelection, game.CurrentSceneName);
            Assert.False(game.IsLoadingNextModule);
            Assert.NotNull(GameObject.Find("Stone"));
        }
    }
}
