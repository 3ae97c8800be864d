using UnityEngine;

namespace QuateVia.avatar.items
{
    public enum AvatarBodyPart
    {
        WHOLE,
        HEAD
    }

    // SCAFFOLD
    public class TimedAvatarScaler : MonoBehaviour
    {
        public void SetAvatar(GameObject avatar)
        {
        }
    }
}
