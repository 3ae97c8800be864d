using UnityEngine;

namespace QuateVia
{
    // SCAFFOLD
    public class CoinCounterNew : MonoBehaviour
    {
        public enum CounterType
        {
            Animated,
            Static
        }

        public CounterType counterType;

        public int CoinCount { get; set; }

        public bool CanAnimate { get; set; }
    }

    // SCAFFOLD
    public class FollowTransform : MonoBehaviour
    {
        public void UpdatePosition()
        {
        }
    }
}
