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
    public class ConversationSystem : MonoBehaviour
    {
        public static ConversationSystem Instance { get; private set; }

        public static bool HasInstance
        {
            get { return Instance != null; }
        }

        public DefaultDelegate conversationEndCallback;

        public void ParseDialogue(string text)
        {
        }

        public void SetParticipantPortraits(GameObject left, GameObject right)
        {
        }

        public bool BeginConversation(DefaultDelegate endCallback)
        {
            return false;
        }
    }

    // SCAFFOLD
    public class FollowTransform : MonoBehaviour
    {
        public void UpdatePosition()
        {
        }
    }
}
