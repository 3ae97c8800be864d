using UnityEngine;

namespace QuateVia.debug
{
    /// <summary>
    /// Debug commands on the persistent object: F12 turns the cheats on and off (in debug builds), and the FPS meter
    /// logs the frame rate each second while it is on.
    /// </summary>
    public class DebugCommands : MonoBehaviour
    {
        private bool showFPS;
        private int frames;
        private float since;

        public void ToggleFPSMeter()
        {
            showFPS = !showFPS;
            frames = 0;
            // Restarting the window keeps the time spent off out of the first reading.
            since = Time.unscaledTime;
            Debug.Log("FPS meter " + (showFPS ? "on" : "off"));
        }

        private void Update()
        {
            // Checked before the FPS return, so F12 works with the meter off.
            if (Game.IsDebugBuild && GInput.GetKeyDown(KeyCode.F12))
            {
                Ekapeli.CheatsEnabled = !Ekapeli.CheatsEnabled;
                Debug.Log("Cheats " + (Ekapeli.CheatsEnabled ? "on" : "off"));
            }
            if (!showFPS)
                return;
            frames++;
            if (Time.unscaledTime - since >= 1f)
            {
                // Frames over the real elapsed time, e.g. 62 frames in 1.03 s logs 60; unscaled
                // time keeps slow motion out of it.
                Debug.Log("FPS: " + Mathf.RoundToInt(frames / (Time.unscaledTime - since)));
                frames = 0;
                since = Time.unscaledTime;
            }
        }
    }
}
