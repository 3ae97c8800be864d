/*
 * TimedAvatarScaler scales one transform at a time, the avatar or its head, and saves that
 * transform's earlier scale to put back. Scale asks the level selector first, which may refuse or
 * change the multiplier; Update counts the duration down, and Revert restores the scale and tells
 * the selector the scaling ended.
 */
using QuateVia.levelselector;
using UnityEngine;

namespace QuateVia.avatar.items
{
    public enum AvatarBodyPart
    {
        WHOLE,
        HEAD
    }

    /// <summary>
    /// Scales the module's avatar (or its head) for a while, when the level selector allows it, and scales it back.
    /// </summary>
    public class TimedAvatarScaler : MonoBehaviour
    {
        private GameObject avatar;
        private Transform scaled;
        private Vector3 originalScale;
        private float timeLeft;

        public void SetAvatar(GameObject avatar)
        {
            // Puts back any part of the previous avatar still scaled before the avatar changes.
            Revert();
            this.avatar = avatar;
        }

        public void Scale(Vector3 scaleMul, AvatarBodyPart bodyPart, float duration)
        {
            BaseLevelSelector selector = FindObjectOfType<BaseLevelSelector>();
            // The selector can change scaleMul through the ref before it is used.
            if (avatar == null || (selector != null && !selector.OnAvatarScale(ref scaleMul, bodyPart)))
                return;
            Transform target = bodyPart == AvatarBodyPart.HEAD ? avatar.GetComponent<EyeFollower>().head : avatar.transform;
            // Switching target restores the old one; on the same target the multiplier applies to
            // the saved scale, so scaling by 2 twice gives 2, not 4, and only restarts the timer.
            if (scaled != target)
            {
                if (scaled != null)
                    scaled.localScale = originalScale;
                scaled = target;
                originalScale = target.localScale;
            }
            target.localScale = Vector3.Scale(originalScale, scaleMul);
            timeLeft = duration;
            Debug.Log("Avatar " + bodyPart + " scaled by " + scaleMul + " for " + duration + " s");
        }

        private void Update()
        {
            // Counts game time; a zero timeLeft means no timer, so Revert fires once when it
            // crosses zero.
            if (timeLeft > 0f && (timeLeft -= Time.deltaTime) <= 0f)
                Revert();
        }

        public void Revert()
        {
            if (scaled is null) // nothing scaled; a destroyed avatar still ends its scaling
                return;
            if (scaled != null)
                scaled.localScale = originalScale;
            scaled = null;
            timeLeft = 0f;
            Debug.Log("Avatar scale reverted");
            BaseLevelSelector selector = FindObjectOfType<BaseLevelSelector>();
            if (selector != null)
                selector.OnAvatarScaleFinished();
        }
    }
}
