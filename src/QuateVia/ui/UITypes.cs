using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ui
{
    /// <summary>
    /// A graphic that draws nothing and, while it is a raycast target, keeps clicks from the UI and the world behind it.
    /// </summary>
    public class EmptyBlockingGraphic : Graphic
    {
    }

    public static class GUIHandler
    {
        private static readonly List<CanvasGroup> disabledGroups = new List<CanvasGroup>();
        private static bool disabledUIObjects;

        /// <summary>
        /// While true, the UI shown when it was set stays non-interactable: the canvas groups that were interactable
        /// then are turned back on when it is set false.
        /// </summary>
        public static bool DisabledUIObjects
        {
            get { return disabledUIObjects; }
            set
            {
                disabledUIObjects = value;
                if (value)
                {
                    foreach (CanvasGroup group in Object.FindObjectsOfType<CanvasGroup>())
                    {
                        // Only groups that are interactable now are recorded. Groups already off
                        // stay off when everything is turned back on.
                        if (group.interactable)
                        {
                            group.interactable = false;
                            disabledGroups.Add(group);
                        }
                    }
                }
                else
                {
                    foreach (CanvasGroup group in disabledGroups)
                    {
                        // A group destroyed in the meantime compares equal to null and is skipped.
                        if (group != null)
                            group.interactable = true;
                    }
                    // Cleared so the next disable records a new set of groups.
                    disabledGroups.Clear();
                }
                Debug.Log("Other UI " + (value ? "disabled" : "enabled"));
            }
        }
    }
}
