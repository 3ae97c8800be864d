/*
 * Turns pointer clicks on a map object into its onClick event, either at once or after the avatar
 * has walked up to it. In avatar mode, OnPointerClick clicks straight away if the avatar already
 * stands in range. Otherwise it sends the avatar there and starts a coroutine that polls the
 * distance, slows the avatar near the spot and stops it. ClickWhenFacing then turns the avatar,
 * and optionally the object, before onClick fires. The clickHandled flag, reset on each pointer
 * click and set when ClickWhenFacing starts, keeps the polling coroutine and PerformClick from
 * both firing one click.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace QuateVia.adventuremap
{
    public class MapObjectClickable : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public enum ActivationType
        {
            AvatarActivated, // When the avatar walks close enough
            UserClick, // Userclick on the item
        }

        [Tooltip("Does the avatar need to navigate to the object in order for click to happen?")]
        public ActivationType clickActivationType;

        [Tooltip("The max distance from clickable avatar can be for the click to happen")]
        public float avatarActivationRadius = 2f;


        /// <summary>
        /// When set, the avatar walks to the object's position plus navigationOffset instead of to
        /// its pivot.
        /// </summary>
        [SerializeField] private bool applyNavigationOffset;
        [SerializeField] private Vector3 navigationOffset = Vector3.zero;
        [SerializeField] private bool ObjectMustFaceAvatar;
        [SerializeField] private bool avatarMustFaceObject = true;

        public UnityEvent onClick = new UnityEvent();

        [Space]
        public UnityEvent onPointerEnter = new UnityEvent();
        public UnityEvent onPointerExit = new UnityEvent();

        private Coroutine activationRoutine;
        private Coroutine makeObjectFacePlayerRoutine;

        bool clickHandled;

        /// <summary>
        /// -1 marks the avatar agent radius as not yet read; OnPointerClick fills it on first use
        /// and keeps it from then on.
        /// </summary>
        float avatarAgentRadius = -1f;

        public void OnPointerClick(PointerEventData eventData)
        {
            // Clicks are ignored while the game is paused or the component is disabled.
            if (onClick == null || Game.Paused || !enabled)
                return;

            if (clickActivationType == ActivationType.UserClick)
            {
                onClick.Invoke();
            }
            else if (clickActivationType == ActivationType.AvatarActivated)
            {
                if(AvatarNavigator.HasInstance)
                {
                    AvatarNavigator avatarNav = AvatarNavigator.Instance;

                    if (avatarNav == null)
                    {
                        Debug.LogWarning("Avatar navigator was not found in click handling?");
                        return;
                    }

                    clickHandled = false;
                    if(avatarAgentRadius < 0f)
                    {
                        avatarAgentRadius = avatarNav.GetComponent<NavMeshAgent>().radius;
                    }

                    Vector3 navigationSpot;
                    if (applyNavigationOffset)
                    {
                        navigationSpot = transform.position + navigationOffset;
                    }
                    else
                    {
                        navigationSpot = transform.position;
                    }

                    // Check the distance of the clickable and the player:
                    Vector3 fromClickableToNavigator = avatarNav.transform.position - navigationSpot;
                    // Distances are measured on the ground plane; any height difference is
                    // ignored.
                    fromClickableToNavigator.y = 0f;
                    if (fromClickableToNavigator.magnitude <= avatarActivationRadius)
                    {
                        // Close enough to click already
                        if (!avatarNav.GetComponent<AvatarLocomotion>().IsMoving)
                        {
                            // Runs only when the avatar is standing still; a click while the
                            // avatar is in range but moving does nothing.
                            StartCoroutine(ClickWhenFacing());
                        }
                    }
                    else
                    {
                        // The coroutine below watches the distance itself alongside the navigator,
                        // and AvatarStopped can cancel it.
                        avatarNav.NavigateTo(navigationSpot, this, -1f, AvatarStopped, avatarActivationRadius);

                        activationRoutine = StartCoroutine(ActivateWhenReachedClickable(avatarNav));
                    }
                }
            }
        }

        IEnumerator ActivateWhenReachedClickable(AvatarNavigator avatarNav)
        {
            // Activation distance is the avatar radius plus 0.3 plus the object's own size: a
            // non-carving capsule obstacle's radius, or else a child agent's radius. With avatar
            // radius 0.5 and obstacle radius 1 that gives 1.8, which is then raised to at least
            // avatarActivationRadius and 0.5, so 2 with the default radius.
            float activationDistance = avatarAgentRadius + 0.3f;

            NavMeshObstacle obstacle = GetComponentInChildren<NavMeshObstacle>();
            if(obstacle != null && !obstacle.carving && obstacle.shape == NavMeshObstacleShape.Capsule)
            {
                activationDistance += obstacle.radius;
            }
            else
            {
                NavMeshAgent agent = GetComponentInChildren<NavMeshAgent>();
                if(agent != null)
                {
                    activationDistance += agent.radius;
                }
            }
            activationDistance = Mathf.Max(avatarActivationRadius, Mathf.Max(0.5f, activationDistance));

            NavMeshAgent avatarAgent = avatarNav.GetComponent<NavMeshAgent>();

            // Polls once per frame until arrival, or until this object is destroyed or
            // deactivated.
            while (onClick != null && this != null && gameObject != null && gameObject.activeInHierarchy)
            {
                Vector3 navigationSpot;
                if (applyNavigationOffset)
                {
                    navigationSpot = transform.position + navigationOffset;
                }
                else
                {
                    navigationSpot = transform.position;
                }

                // Check the distance of the clickable and the player:
                Vector3 fromClickableToNavigator = avatarNav.transform.position - navigationSpot;
                fromClickableToNavigator.y = 0f;
                float distance = fromClickableToNavigator.magnitude;
                
                // Decelerate close to clickable
                if(distance < activationDistance*1f)
                {
                    // A sqrMagnitude of 7.5 is a speed of about 2.74; a faster avatar loses 15% of
                    // its velocity each frame while inside the activation distance.
                    if (avatarAgent.velocity.sqrMagnitude > 7.5f)
                    {
                        avatarAgent.velocity = avatarAgent.velocity * 0.85f;
                    }
                }
                
                // Arrival means within 80% of the distance at low speed, or within 50% at any
                // speed: with distance 2, that is 1.6 units when slow or 1 unit regardless.
                if ((distance <= activationDistance*0.8f && avatarAgent.velocity.sqrMagnitude < 7.5f) || distance < activationDistance*0.5f)
                {
                    avatarNav.StopNavigating();
                    if(!clickHandled)
                    {
                        StartCoroutine(ClickWhenFacing());
                    }
                    yield break;
                }

                yield return null;
            }
        }

        /// <summary>
        /// Same range check as OnPointerClick but with squared values and without waiting for the
        /// avatar to stop; it returns early when a click was already handled.
        /// </summary>
        internal void PerformClick(AvatarNavigator avatarNav)
        {
            if(clickHandled)
            {
                // Previously executed through the coroutine
                return;
            }

            Vector3 navigationSpot;
            if (applyNavigationOffset)
            {
                navigationSpot = transform.position + navigationOffset;
            }
            else
            {
                navigationSpot = transform.position;
            }

            // Check the distance of the clickable and the player:
            Vector3 fromClickableToNavigator = avatarNav.transform.position - navigationSpot;
            fromClickableToNavigator.y = 0f;
            if (fromClickableToNavigator.sqrMagnitude <= avatarActivationRadius*avatarActivationRadius)
            {
                StartCoroutine(ClickWhenFacing());
            }
        }

        IEnumerator ClickWhenFacing()
        {
            // Set before any waiting, so PerformClick and the polling coroutine can't start a
            // second click for this activation.
            clickHandled = true;

            if(ObjectMustFaceAvatar)
            {
                makeObjectFacePlayerRoutine = StartCoroutine(MakeObjectFacePlayer());
            }

            if (avatarMustFaceObject)
            {
                AvatarNavigator avatarNav = AvatarNavigator.Instance;
                AvatarLocomotion locomotion = avatarNav.GetComponent<AvatarLocomotion>();
                // If the avatar starts moving before it faces the object, the loop ends and
                // onClick is never invoked for this click.
                while (!locomotion.IsMoving)
                {
                    Vector3 lookDirection = transform.position - avatarNav.transform.position;
                    lookDirection.y = 0f;
                    Quaternion desiredRotation = Quaternion.LookRotation(lookDirection);

                    // Only headings are compared; within 10 degrees counts as facing.
                    float angleDifference = Mathf.Abs(Mathf.DeltaAngle(desiredRotation.eulerAngles.y, avatarNav.transform.rotation.eulerAngles.y));
                    if (angleDifference < 10f)
                    {
                        onClick.Invoke();
                        yield break;
                    }

                    // Lerp by deltaTime*10 covers a share of the remaining turn each frame, so the
                    // avatar eases into the heading.
                    avatarNav.transform.rotation = Quaternion.Lerp(avatarNav.transform.rotation, desiredRotation, Time.deltaTime * 10f);
                    yield return null;
                }
            }
            else
            {
                onClick.Invoke();
            }
        }

        IEnumerator MakeObjectFacePlayer()
        {
            AvatarNavigator avatarNav = AvatarNavigator.Instance;
            AvatarLocomotion locomotion = avatarNav.GetComponent<AvatarLocomotion>();
            while (!locomotion.IsMoving)
            {
                // Direction from the object to the avatar, the reverse of the one in
                // ClickWhenFacing, flattened to the ground.
                Vector3 lookDirection = -transform.position + avatarNav.transform.position;
                lookDirection.y = 0f;
                Quaternion desiredRotation = Quaternion.LookRotation(lookDirection);

                float angleDifference = Mathf.Abs(Mathf.DeltaAngle(desiredRotation.eulerAngles.y, transform.rotation.eulerAngles.y));
                if (angleDifference < 10f)
                {
                    yield break;
                }

                // Turns a little slower than the avatar, at rate 8, and stops once within 10
                // degrees or when the avatar moves.
                transform.rotation = Quaternion.Lerp(transform.rotation, desiredRotation, Time.deltaTime * 8f);
                yield return null;
            }

        }

        /// <summary>
        /// Passed to NavigateTo as a callback; cancels the distance polling and any object turning
        /// still under way.
        /// </summary>
        private void AvatarStopped()
        {
            // Carefully stop coroutine to check if avatar was close enough:
            if (activationRoutine != null)
            {
                StopCoroutine(activationRoutine);
                activationRoutine = null;
            }

            if (makeObjectFacePlayerRoutine != null)
            {
                StopCoroutine(makeObjectFacePlayerRoutine);
                makeObjectFacePlayerRoutine = null;
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (onPointerEnter != null)
            {
                // Pointer enter and exit are forwarded as is, regardless of pause state or
                // activation type.
                onPointerEnter.Invoke();
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (onPointerExit != null)
            {
                onPointerExit.Invoke();
            }
        }
    }
}
