/*
 * Drives the avatar's walking animation and head look-at from a NavMeshAgent. StartMoving and
 * StopMoving switch the agent on and off. Update feeds the agent's speed to the Animator's "Speed"
 * parameter, aims the head ahead along the path and stops the avatar once its velocity fades.
 * Start attaches an AnimatorEventDispatcher whose IK callback smooths the head turn and blends the
 * look-at weight in and out. In giant mode, walking also shakes the map camera and drives the
 * footstep particles.
 */
using QuateVia.avatar;
using UnityEngine;
using UnityEngine.AI;

namespace QuateVia.adventuremap {
    [RequireComponent(typeof(NavMeshAgent))]
    [RequireComponent(typeof(EyeFollower))]
    public class AvatarLocomotion : MonoBehaviour {
        /// <summary>
        /// The parameter name is hashed once so each frame's SetFloat skips the string lookup.
        /// </summary>
        private static readonly int ANIM_SPEED = Animator.StringToHash("Speed");

        [Header("Walking animation")]
        [SerializeField]
        private float walkAnimationSpeed = 1f;

        [SerializeField]
        private float lookAtCoolTime = 0.2f;
        [SerializeField]
        private float lookAtHeatTime = 0.2f;
        [SerializeField]
        private float headTurningSpeed = 1f;
        [SerializeField]
        private float lookAtDelay = 0.5f;
        [Header("Look At")]
        private Vector3 lookAtTargetPosition;
        private Transform head;
        private Vector3 lookAtPosition;
        private float lookAtWeight;

        /// <summary>
        /// Seconds left during which Update keeps the target set by OverrideLookAtPosition instead
        /// of aiming at the path's steering point.
        /// </summary>
        private float lookAtOverrideTime = 0;

        private Animator _animController;
        /// <summary>
        /// Found lazily in children on first use and cached after that.
        /// </summary>
        public Animator AnimController {
            get {
                if(_animController == null) {
                    _animController = gameObject.GetComponentInChildren<Animator>();
                }
                return _animController;
            }
        }
        private NavMeshAgent agent;
        private EyeFollower eyeFollower;

        /// <summary>
        /// For tracking, if the character has just begun walking, this starts at 0, which once
        /// incremented and compared with Time.frameCount implies Time.frameCount is only greater
        /// than startedMovingOnFrame + 1 after 2 or more frames have passed.
        /// </summary>
        private int startedMovingOnFrame = 0;

        public bool IsMoving {
            get {
                if(agent == null) {
                    return false;
                }
                // A squared-speed threshold of 0.001 means a speed of about 0.03 units per second.
                return agent.velocity.sqrMagnitude > 0.001f;
            }
        }
        public bool IsLooking { get; set; }

        /// <summary>
        /// The look target is placed 5 units from the avatar toward pos. A duration of zero or less
        /// falls back to lookAtDelay.
        /// </summary>
        internal void OverrideLookAtPosition(Vector3 pos, float duration = -1) {
            Vector3 lookDir = (pos - transform.position);
            lookAtTargetPosition = transform.position + lookDir.normalized * 5;

            if(duration > 0) {
                lookAtOverrideTime = duration;
            } else {
                lookAtOverrideTime = lookAtDelay;
            }
        }

        internal float DefaultStoppingDistance {
            get;
            private set;
        }
        
        private MapCamera mapCamera;

        private AvatarFootstepEffects footstepEffects;

        private void Awake() {
            agent = GetComponent<NavMeshAgent>();
            footstepEffects = GetComponent<AvatarFootstepEffects>();
        }

        private void Start() {
            // The agent is enabled and warped onto the current position before its
            // stoppingDistance is read as the default.
            agent.enabled = true;
            agent.Warp(transform.position);
            agent.updateRotation = true;

            // Captured before any NavigateTo call changes agent.stoppingDistance, so the navigator
            // can restore it later.
            DefaultStoppingDistance = agent.stoppingDistance;

            // OnAnimatorIK is only delivered to scripts on the Animator's own object, so a
            // dispatcher placed there forwards it to this class.
            var dispatcher = AnimController.gameObject.AddComponent<AnimatorEventDispatcher>();
            dispatcher.onAnimatorIK += OnAnimatorIKEvent;

            eyeFollower = GetComponent<EyeFollower>();
            head = eyeFollower.head.transform;

            lookAtTargetPosition = lookAtPosition = head.position + head.forward;

            IsLooking = true;
            
            mapCamera = AdventureMap.Instance.MapCamera.GetComponent<MapCamera>();

            if(footstepEffects != null) {
                footstepEffects.InitializeFootstepEffects(gameObject);
            }

            // The avatar starts idle, with the agent disabled.
            StopMoving();
        }
        
        public void StartMoving() {
            agent.enabled = true;
            if(agent.isOnNavMesh) {
                agent.isStopped = false;
            }
            agent.updateRotation = true;
            IsLooking = true;

            // Recorded so that Update does not stop the avatar on the first frame, before the
            // agent has built up any velocity.
            startedMovingOnFrame = Time.frameCount;
        }

        public void StopMoving() {
            if(agent.isOnNavMesh) {
                agent.ResetPath();
                agent.isStopped = true;
            }
            agent.updateRotation = false;
            agent.velocity = Vector3.zero;
            agent.enabled = false;
            if(AnimController != null) {
                AnimController.SetFloat(ANIM_SPEED, 0);
            }

            if(footstepEffects != null) {
                footstepEffects.EnableEffect(false);
            }
        }

        private void Update() {
            if(!agent.isOnNavMesh) {
                return;
            }
            Vector3 velocity = agent.velocity;
            float sqSpeed = velocity.sqrMagnitude;
            float speed = velocity.magnitude;
            // Example: a velocity of 1.75 with agent.speed 3.5 gives 0.5, which is then scaled by
            // walkAnimationSpeed.
            float animSpeed = speed / agent.speed;
            AnimController.SetFloat(ANIM_SPEED, animSpeed*walkAnimationSpeed);

            // The head follows the path only while the avatar is moving and still outside the
            // stopping distance.
            if(sqSpeed > 0 && agent.remainingDistance > agent.stoppingDistance && agent.hasPath) {
                Vector3 lookTarget = lookAtTargetPosition;
                if(lookAtOverrideTime > 0) {
                    lookAtOverrideTime -= Time.deltaTime;
                } else {
                    // The steering target plus the avatar's forward keeps the look point a little
                    // ahead of the next path corner.
                    lookTarget = agent.steeringTarget + transform.forward;
                }
                // The target is kept at head height so the head turns level rather than tilting.
                lookTarget.y = head.position.y;
                lookAtTargetPosition = lookTarget;
                eyeFollower.lookAtPosition = lookTarget;

                if(AvatarAnimationAudio.GiantMode && mapCamera != null) {
                    // The animation speed in giant mode is rather high
                    // To accommodate this, we slightly slow down this shake effect in giant mode
                    float setSpeed = AnimController.GetFloat(ANIM_SPEED);
                    // Shake time builds up every frame in proportion to the current animation
                    // speed.
                    mapCamera.ShakeTimer += setSpeed * 0.025f;

                    if(footstepEffects != null) {
                        footstepEffects.UpdateEffect();
                    }
                }
            } else if(sqSpeed < 0.0001f) {
                eyeFollower.lookAtPosition = lookAtTargetPosition;

                // If StartMoving ran on frame N, an automatic stop is allowed only from frame N+2
                // on.
                if(!agent.isStopped && Time.frameCount > startedMovingOnFrame + 1) {
                    StopMoving();
                }
            }
        }

        private void OnAnimatorIKEvent(int layerIndex) {
            // Both points are flattened to head height so all direction math below is horizontal.
            lookAtTargetPosition.y = lookAtPosition.y = head.position.y;

            float targetWeight = IsLooking ? 1f : 0f;

            // A target within 1 unit of the head gives an unstable direction, so it is replaced by
            // a point 2 units straight ahead.
            if((head.position - lookAtTargetPosition).sqrMagnitude <= 1f) {
                lookAtTargetPosition = head.position + base.transform.forward * 2f;
            }

            Vector3 currentLookDir = lookAtPosition - head.position;
            Vector3 targetLookDir = lookAtTargetPosition - head.position;

            // Turn speed scales with the squared gap between directions, divided by 9. Gaps of 3
            // units or more turn at full speed; a 1.5-unit gap gives 2.25/9 = 0.25 of full speed,
            // so the head eases in near its target.
            float turnScale = Mathf.Clamp01((targetLookDir - currentLookDir).sqrMagnitude / 9);

            // An infinite magnitude delta lets the vector's length change freely, so only the turn
            // angle is limited.
            currentLookDir = Vector3.RotateTowards(currentLookDir, targetLookDir,
                headTurningSpeed * Time.deltaTime * turnScale, float.PositiveInfinity);
            currentLookDir.y = 0;
            lookAtPosition = head.position + currentLookDir;

            // lookAtHeatTime is used while the weight rises and lookAtCoolTime while it falls.
            // With 0.2, a full change from 0 to 1 takes 0.2 seconds.
            float lookAtSpeed = targetWeight > lookAtWeight ? lookAtHeatTime : lookAtCoolTime;
            lookAtWeight = Mathf.MoveTowards(lookAtWeight, targetWeight, Time.deltaTime / lookAtSpeed);
            // Arguments are overall weight, body 0.1, head 0.5, eyes 0 and clamp 0.5.
            AnimController.SetLookAtWeight(lookAtWeight, 0.1f, 0.5f, 0f, 0.5f);

            AnimController.SetLookAtPosition(lookAtPosition);
        }
    }
}
