using UnityEngine;

namespace QuateVia.avatar
{
    public class EyeFollower : MonoBehaviour
    {
    }

    public static class AvatarAnimationAudio
    {
    }

    public static class AvatarButtonManager
    {
    }

    public class RevertAvatarScale : MonoBehaviour
    {
    }
}
