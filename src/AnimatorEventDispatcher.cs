/*
 * Relays the required Animator's root-motion and IK callbacks on this GameObject to C# event
 * subscribers, skipping each call when nobody subscribed.
 */
using QuateVia;

using UnityEngine;

[RequireComponent(typeof(Animator))]
public class AnimatorEventDispatcher : MonoBehaviour
{
    public event DefaultDelegate onAnimatorMove;
    public event IntDelegate onAnimatorIK;

    void OnAnimatorMove()
    {
        if(onAnimatorMove != null)
            onAnimatorMove();
    }

    void OnAnimatorIK(int layerIndex)
    {
        if(onAnimatorIK != null)
            onAnimatorIK(layerIndex);
    }
}
