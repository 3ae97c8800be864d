/*
 * Turns map clicks into avatar walks and holds the avatar's single instance. NavigateTo snaps the
 * clicked point onto the nearest reachable part of the NavMesh, sets the agent path and hands the
 * movement to AvatarLocomotion. Update then watches for three things: the avatar getting stuck,
 * the walk ending and the avatar idling. The completion listener is one-shot: it is cleared before
 * it is invoked, and a pending listener fires whenever a new navigation starts or navigation is
 * stopped. Alt+Shift with cheats on, or the level selector's warping mode, warps the avatar
 * instead of walking.
 */
using UnityEngine.AI;
using UnityEngine;
using UnityEngine.Events;

namespace QuateVia.adventuremap {
    [RequireComponent(typeof(NavMeshAgent))]
    [RequireComponent(typeof(AvatarLocomotion))]
    public class AvatarNavigator : MonoBehaviour {
        private static AvatarNavigator _instance;
        /// <summary>
        /// Holds at most one listener; it is also dropped without being called when this component
        /// is disabled.
        /// </summary>
        public DefaultDelegate onNavigationFinished;

        [Header("Idling")]
        [SerializeField]
        private float secondsBeforeIdle = 2.0f;

        public UnityEvent onIdleEvent = new UnityEvent();

        /// <summary>
        /// wasMoving makes sure the finish listener fires only after the avatar has actually
        /// walked. idleEventFired limits the idle event to once per navigation.
        /// </summary>
        private bool wasMoving = false;
        private float idleTimer = 0;
        private bool idleEventFired = false;

        private NavMeshAgent agent;
        private AvatarLocomotion locomotion;

        public Vector3 TargetPos {
            get {
                return agent.destination;
            }
        }

        public static bool HasInstance {
            get {
                return _instance != null;
            }
        }

        public static AvatarNavigator Instance {
            get {
                return _instance;
            }
        }
        
        private void Awake() {
            agent = GetComponent<NavMeshAgent>();
            locomotion = GetComponent<AvatarLocomotion>();

            // The most recent Awake becomes the instance, and OnDestroy clears it.
            _instance = this;

            // The area mask combines the "Walkable" area's bit with the bit for area index 4.
            walkableMask = (1 << NavMesh.GetAreaFromName("Walkable")) | (1 << 4);
        }

        private void OnDisable() {
            onNavigationFinished = null;
        }

        private void OnDestroy() {
            _instance = null;
        }
        
        /// <summary>
        /// Drops the point onto the Terrain layer with a ray from 5 units above, reaching 30 units
        /// down. It then snaps to the NavMesh within 10 units and returns whether that snap
        /// succeeded.
        /// </summary>
        public bool SetStartingPosition(Vector3 pos) {
            RaycastHit hit;
            if(Physics.Raycast(pos + new Vector3(0, 5, 0), Vector3.down, out hit, 30, (1 << LayerMask.NameToLayer("Terrain")))) {
                pos = hit.point;
            }
            // The localized NavMesh is rebuilt around the point before sampling, so the sample
            // uses NavMesh data for this area.
            LocalizedNavMesh.Instance.UpdateNavMeshWithPosition(pos);

            bool found = false;
            NavMeshHit navHit;
            if(NavMesh.SamplePosition(pos, out navHit, 10, walkableMask)) {
                agent.Warp(navHit.position);
                transform.position = navHit.position;
                found = true;
            } else {
                Debug.LogWarning("Didn't find suitable position for the avatar near " + pos);
                agent.Warp(pos);
                transform.position = pos;
            }
            // Locomotion is enabled whether or not a NavMesh point was found.
            locomotion.enabled = true;
            
            return found;
        }
        
        /// <summary>
        /// Moves the avatar instantly. The terrain drop and the reachable-point snapping are each
        /// optional.
        /// </summary>
        public void Warp(Vector3 pos, bool raycastToTerrain, bool sampleNavMesh = false) {
            RaycastHit hit;
            if(raycastToTerrain && Physics.Raycast(pos + new Vector3(0, 5, 0), Vector3.down, out hit, 30, (1 << LayerMask.NameToLayer("Terrain")))) {
                pos = hit.point;
            }
            if (sampleNavMesh) {
                pos = SamplePositionFromNavMeshThatAgentCanReach(pos);
            }

            agent.Warp(pos);
            transform.position = pos;
        }

        /// <summary>
        /// Snaps to the NavMesh within 4 units, then paths there from the avatar and returns the
        /// path's last corner. For a partial path that corner is the closest reachable point; for
        /// an invalid path the snapped point is returned unchanged.
        /// </summary>
        private Vector3 SamplePositionFromNavMeshThatAgentCanReach(Vector3 pos) {
            NavMeshPath path = new NavMeshPath();
            NavMeshHit navHit;
            if(NavMesh.SamplePosition(pos, out navHit, 4.0f, walkableMask)) {
                pos = navHit.position;
            }
            // StopMoving disables the agent, and the agent must be enabled for CalculatePath.
            agent.enabled = true;
            agent.CalculatePath(pos, path); // Calculate path to reach the original position
            if(path.status != NavMeshPathStatus.PathInvalid) {
                // If we don't have full path, take the last path corner and move there
                Vector3[] corners = path.corners;
                for(int i = 1; i < corners.Length; ++i) {
                    Debug.DrawLine(corners[i - 1], corners[i], Color.blue, 5);
                }
                pos = corners[corners.Length - 1];
            }
            return pos;
        }

        /// <summary>
        /// Order matters: locomotion stops first, then any pending listener fires, so the listener
        /// sees a stopped avatar.
        /// </summary>
        public void StopNavigating() {
            locomotion.StopMoving();
            CallFinishedListener();
            onNavigationFinished = null;
            navigationTargetClickable = null;
        }

        public void NavigateTo(Vector3 targetPos, MapObjectClickable clickedObject, float stoppingDistance = -1, 
            DefaultDelegate navigationFinishedListener = null, float activationRadius = -1) {
            // Any listener from an interrupted walk fires before it is replaced, so callers are
            // told even when their walk is cut short.
            CallFinishedListener();
            stuckTimer = 0;
            avatarPos = transform.position;
            navigationTargetClickable = clickedObject;

            NavMesh.avoidancePredictionTime = 0;

            NavMeshHit hit;

            // Alt alone with cheats on falls through to normal walking; Shift must also be held,
            // unless the selector is in warping mode.
            if((Ekapeli.CheatsEnabled && (GInput.GetKey(KeyCode.LeftAlt) || GInput.GetKey(KeyCode.RightAlt))) || AdventureMapLevelSelector.AvatarWarping) {
                if(AdventureMapLevelSelector.AvatarWarping || GInput.GetKey(KeyCode.LeftShift) || GInput.GetKey(KeyCode.RightShift)) {
                    if(NavMesh.SamplePosition(targetPos, out hit, 4.0f, walkableMask)) {
                        targetPos = hit.position;
                    }
                    Warp(targetPos, false, false);
                    StopNavigating();
                    if(AdventureMapLevelSelector.HasInstance) {
                        AdventureMapLevelSelector.Instance.VisualizeClick(targetPos, NavMeshPathStatus.PathComplete);
                    }
                    return;
                }
            }

            Vector3 rawTargetPos = targetPos;

            targetPos = SamplePositionFromNavMeshThatAgentCanReach(targetPos);
            if(clickedObject != null) {
                // If the reachable point is more than about 0.03 units (squared 0.001) from the
                // click, the stopping distance tightens to 0.1 so the avatar gets as close as it
                // can.
                if((rawTargetPos - targetPos).sqrMagnitude >= 0.001f) {
                    stoppingDistance = 0.1f;
                }
            }

            // A negative stoppingDistance means "use the agent's default".
            if(stoppingDistance >= 0) {
                agent.stoppingDistance = stoppingDistance;
            } else {
                agent.stoppingDistance = locomotion.DefaultStoppingDistance;
            }
            Debug.DrawLine(targetPos + new Vector3(-1, 0, 0), targetPos + new Vector3(1, 0, 0), Color.red, 2);
            Debug.DrawLine(targetPos + new Vector3(0, 0, -1), targetPos + new Vector3(0, 0, 1), Color.red, 2);

            locomotion.OverrideLookAtPosition(targetPos);
            locomotion.IsLooking = true;

            idleTimer = 0;
            idleEventFired = false;

            NavMeshPath path = new NavMeshPath();
            agent.enabled = true;
            agent.CalculatePath(targetPos, path);

            NavMeshPathStatus pathStatus = path.status;

            // Example: with a 0.5-unit horizontal gap between the reachable and clicked points and
            // a 0.1 stopping distance, the total is 0.6, which passes an activation radius of 1.
            if(activationRadius > 0) {
                // Check if the target position, accounting for stopping distance, is ok
                Vector3 diff = targetPos - rawTargetPos;
                diff.y = 0;
                float dist = diff.magnitude + agent.stoppingDistance;
                if(dist > activationRadius) {
                    pathStatus = NavMeshPathStatus.PathInvalid;
                }
            }
            if(AdventureMapLevelSelector.HasInstance) {
                AdventureMapLevelSelector.Instance.VisualizeClick(rawTargetPos, pathStatus);
            }
            // On an invalid path the avatar does not move, and the new listener is never called.
            if(pathStatus == NavMeshPathStatus.PathInvalid) {
                onNavigationFinished = null;
            } else {
                agent.SetPath(path);
                locomotion.StartMoving();

                // Reset so that Update fires the listener only after movement has been seen.
                wasMoving = false;
                onNavigationFinished = navigationFinishedListener;
            }
        }

        /// <summary>
        /// avatarPos is where the avatar was at its last significant move; stuckTimer counts
        /// seconds spent without one.
        /// </summary>
        Vector3 avatarPos;
        float stuckTimer;

        int walkableMask;

        MapObjectClickable navigationTargetClickable;

        private void Update() {
            if(locomotion.IsMoving) {
                idleTimer = 0;
                wasMoving = true;

                Vector3 diff = avatarPos - transform.position;
                diff.y = 0;
                // 0.030625 is 0.175 squared, so horizontal progress under 0.175 units counts as
                // barely moving.
                if(diff.sqrMagnitude < 0.030625f) {
                    // The avatar has barely moved, so it may be stuck
                    stuckTimer += Time.deltaTime;
                    if(stuckTimer >= 0.4f) {
                        // The target is saved before StopNavigating clears it. A stuck avatar
                        // therefore still performs the click on the object it was heading to.
                        MapObjectClickable target = navigationTargetClickable;
                        StopNavigating();
                        stuckTimer = 0;
                        if(target != null) {
                            target.PerformClick(this);
                        }
                    }
                } else {
                    avatarPos = transform.position;
                    stuckTimer = 0;
                }
            } else {
                // The listener fires on the first frame after real movement stops.
                if(wasMoving && onNavigationFinished != null) {
                    CallFinishedListener();
                    wasMoving = false;
                    stuckTimer = 0;
                    avatarPos = transform.position;
                }
                if(!idleEventFired) {
                    idleTimer += Time.deltaTime;
                    if(idleTimer >= secondsBeforeIdle) {
                        // Fires only once per idle period; idleEventFired is reset only by
                        // NavigateTo, not by walking.
                        if(onIdleEvent != null) {
                            onIdleEvent.Invoke();
                            idleEventFired = true;
                        }
                        // Subtracting keeps the leftover time instead of discarding it.
                        idleTimer -= secondsBeforeIdle;
                    }
                }
            }
        }

        /// <summary>
        /// Clearing the field before invoking lets the listener start a new navigation and register
        /// a new listener without it being wiped here, and prevents a second call.
        /// </summary>
        private void CallFinishedListener() {
            if(onNavigationFinished != null) {
                DefaultDelegate listener = onNavigationFinished;
                onNavigationFinished = null;
                listener();
            }
        }
    }
}
