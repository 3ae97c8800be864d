using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.player
{
    /// <summary>
    /// Collects the player data changed during a frame and writes each to disk once at the end of it,
    /// and at once when the application pauses or quits.
    /// </summary>
    public class PlayerDataSaver : MonoBehaviour
    {
        public static PlayerDataSaver Instance { get; private set; }

        private readonly List<ISaveablePlayerData> changed = new List<ISaveablePlayerData>();

        private void Awake()
        {
            // The saver whose Awake runs last becomes the instance.
            Instance = this;
        }

        private void OnDestroy()
        {
            // Changes still pending are written when the saver is destroyed.
            SaveChangedData();
            if (Instance == this)
                Instance = null;
        }

        /// <summary>
        /// importance is not used here; all changed data is written.
        /// </summary>
        public void SubmitChangedData(ISaveablePlayerData data, DataChangeImportance importance)
        {
            // Each data object is held at most once, so it is written once per frame however often
            // it changed.
            if (!changed.Contains(data))
                changed.Add(data);
        }

        private void LateUpdate()
        {
            SaveChangedData();
        }

        private void OnApplicationPause(bool paused)
        {
            // Data is saved when the app pauses, not when it resumes.
            if (paused)
                SaveChangedData();
        }

        private void OnApplicationQuit()
        {
            SaveChangedData();
        }

        public void SaveChangedData()
        {
            for (int i = 0; i < changed.Count; i++)
            {
                changed[i].SaveToDisk(changed[i].Serialize());
            }
            changed.Clear();
        }
    }
}
