using System;
using System.Collections;
using System.Collections.Generic;
using QuateVia.levels;
using UnityEngine;

namespace QuateVia.levelselector.map
{
    // SCAFFOLD
    public class RadialLevelMenu : MonoBehaviour
    {
        public void PresentLevels(List<GameLevel> levels, Action<GameLevel> onChosen, Vector3 worldPosition, Camera camera)
        {
        }
    }

    // SCAFFOLD
    public class MapCard : MonoBehaviour
    {
        public Card Card { get; set; }

        public IEnumerator PlayCard()
        {
            yield break;
        }
    }

    // SCAFFOLD
    public class BaseMapCardBehaviour : MonoBehaviour
    {
        public bool keepInputsDisabled;
    }

    // SCAFFOLD
    public class ZoomFill : MonoBehaviour
    {
        public float Zoom { get; set; }

        public Transform Wrapper
        {
            get { return transform; }
        }

        public bool HasWrapper
        {
            get { return true; }
        }
    }

    // SCAFFOLD
    public static class MapScreen
    {
        public static Card UseCardQueue { get; set; }
    }
}
