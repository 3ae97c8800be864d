using System;
using System.IO;
using QuateVia;
using QuateViaHost;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuateVia.Tests
{
    /// <summary>
    /// Each test starts from a fresh player and starts the game as the host does, with the host's scenes.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        protected readonly StringWriter log = new StringWriter();
        /// <summary>
        /// A new folder per test, so saved player data never carries over to another test.
        /// </summary>
        protected readonly string dataFolder = Path.Combine(Path.GetTempPath(), "quatevia-tests-" + Guid.NewGuid().ToString("N"));

        protected GameTest()
        {
            Host.Reset();
            Host.Output = log;
            Host.PersistentDataPath = dataFolder;
            GInput.ClearEscapeHandlers();
            GInput.inputEnabled = true;
            Scenes.Register();
        }

        protected Ekapeli StartGame(GameID gameID = GameID.EkapeliAlku)
        {
            Ekapeli game = Program.Start(gameID, SceneName.PlayerSelection);
            // Two frames let the first scene load, because scene loads run at the next frame.
            Host.Frames(2);
            return game;
        }

        protected static void Frames(int count = 1)
        {
            Host.Frames(count);
        }

        /// <summary>Clicks the object where it shows on screen: a UI rect at its position, a world object through the main camera.</summary>
        protected static void Click(GameObject target)
        {
            // A RectTransform position is already in screen space; a world object is projected
            // through the main camera.
            Vector3 screen = target.transform is RectTransform ? target.transform.position : Camera.main.WorldToScreenPoint(target.transform.position);
            Host.MouseMove(screen.x, screen.y);
            Frames(1);
            Host.MouseButton(0, true);
            Frames(1);
            Host.MouseButton(0, false);
            Frames(1);
        }

        protected static void Click(string name)
        {
            Click(GameObject.Find(name));
        }

        public void Dispose()
        {
            Host.Quit();
            // Output goes back to the console, so nothing is written to the disposed test's log.
            Host.Output = Console.Out;
            if (Directory.Exists(dataFolder)) Directory.Delete(dataFolder, true);
        }
    }
}
