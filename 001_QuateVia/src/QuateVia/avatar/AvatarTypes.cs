using UnityEngine;

namespace QuateVia.avatar
{
    // SCAFFOLD
    public class EyeFollower : MonoBehaviour
    {
        public Transform head;
        public Vector3 lookAtPosition;
    }

    // SCAFFOLD
    public static class AvatarAnimationAudio
    {
        public static bool GiantMode { get; set; }
    }

    // SCAFFOLD
    public static class AvatarButtonManager
    {
        public static void UpdateButtonsAvailability()
        {
        }
    }

    // SCAFFOLD
    public class RevertAvatarScale : MonoBehaviour
    {
        public void SelectScalerSprite(QuateVia.avatar.items.AvatarBodyPart bodyPart, Vector3 scaleMul)
        {
        }
    }
}
