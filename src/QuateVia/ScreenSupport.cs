using QuateVia.player;
using TMPro;
using UnityEngine;

namespace QuateVia
{
    /// <summary>
    /// The coin counter: shows CoinCount. An animated counter counts, while it can animate, towards the player's coins;
    /// a static one shows what it is given.
    /// </summary>
    public class CoinCounterNew : MonoBehaviour
    {
        public enum CounterType
        {
            Animated,
            Static
        }

        public CounterType counterType;

        [SerializeField]
        private TMP_Text text;

        private int coinCount;

        public int CoinCount
        {
            get { return coinCount; }
            set
            {
                if (coinCount != value)
                    Debug.Log("Coin counter: " + value);
                coinCount = value;
                text.text = value.ToString();
            }
        }

        public bool CanAnimate { get; set; }

        private void Start()
        {
            // An animated counter starts at the player's coins rather than counting up from zero.
            if (counterType == CounterType.Animated)
                CoinCount = PlayerHandler.CurrentPlayer.progress.CoinCount;
        }

        private void Update()
        {
            // Reads the current player every frame, so one must be set for either counter type.
            int coins = PlayerHandler.CurrentPlayer.progress.CoinCount;
            if (counterType == CounterType.Animated && CanAnimate && coinCount != coins)
                CoinCount += coins > coinCount ? 1 : -1;
        }
    }

    /// <summary>
    /// Keeps its object at the target's place, moved by the offset.
    /// </summary>
    public class FollowTransform : MonoBehaviour
    {
        [SerializeField]
        private Transform target;
        [SerializeField]
        private Vector3 offset;

        /// <summary>
        /// LateUpdate runs after all Update calls, so the target's move this frame is followed.
        /// </summary>
        private void LateUpdate()
        {
            UpdatePosition();
        }

        public void UpdatePosition()
        {
            if (target != null)
                transform.position = target.position + offset;
        }
    }
}
