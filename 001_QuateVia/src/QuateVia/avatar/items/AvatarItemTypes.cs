using UnityEngine;

namespace QuateVia.avatar.items
{
    public enum AvatarBodyPart
    {
        WHOLE
    }

    public class TimedAvatarScaler : MonoBehaviour
    {
    }
}
