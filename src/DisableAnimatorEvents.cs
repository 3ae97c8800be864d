/*
 * Turns off animation-clip event firing on this GameObject's required Animator once, when Awake
 * runs.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class DisableAnimatorEvents : MonoBehaviour
{
    void Awake()
    {
        Animator playerAnimator = GetComponent<Animator>();

        if(playerAnimator != null)
        {
            playerAnimator.fireEvents = false;
        }
    }
}
