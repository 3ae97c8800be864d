// The level scenes, one per game module: a camera and the level screen that plays the level GameHandler started.
using QuateVia.ingame;
using UnityEngine;

namespace QuateViaHost
{
    public static class LevelScenes
    {
        public static void Register()
        {
            Host.RegisterScene("MemoryGame", Build);
            Host.RegisterScene("MemorySpanTask", Build);
        }

        private static void Build()
        {
            GameObject cameraObject = new GameObject("Main Camera", typeof(Camera));
            cameraObject.tag = "MainCamera";
            new GameObject("LevelScreen", typeof(LevelScreen));
        }
    }
}
