/*
 * Keeps a camera orbiting a target, in edit mode as well as in play mode. Start copies the
 * serialized orbit angles and distance into the current values. LateUpdate then calls
 * UpdateCamera, which eases those values toward the serialized ones, leads the focus point ahead
 * of the avatar's nav agent velocity, optionally smooths it, and places the camera behind that
 * point along the orbit rotation. A positive ShakeTimer adds a fading position and roll shake on
 * top.
 */
using UnityEngine;
using UnityEngine.AI;

namespace QuateVia.adventuremap
{
	// Needed to update the camera in edit mode
	[ExecuteInEditMode()]
	public class MapCamera : MonoBehaviour
	{
		#region Public props
		
		/// <summary>
		/// Holds orbitDistance as read in Start; later changes to orbitDistance or to the current
		/// distance leave it as it was.
		/// </summary>
		public float OriginalOrbitDistance { get; private set; }

		public Vector3 TargetOffset {
			get {
				return targetOffset;
			}
			set {
				targetOffset = value;
			}
		}

		public float ShakeTimer {
			get {
				return _shakeTimer;
			}
			set {
				// Capped at 1.1. ApplyCameraShake uses min(timer, 1) as the strength, so a full
				// timer shakes at full strength for 0.1 s and then fades linearly.
				_shakeTimer = Mathf.Min(1.1f, value);
			}
		}
		#endregion
		#region Camera controls

		[Header("Camera target")]
		[SerializeField] private Transform target;
		[SerializeField] private Vector3 targetOffset = Vector3.zero;
		[SerializeField] private NavMeshAgent avatarNavMeshAgent;

		[Header("Orbit controls")]
		[Range(1f, 100f)]
		public float orbitDistance = 15f;
        private float currentDistance;
        [SerializeField]
        [Range(-180, 180)]
        private float orbitAngleHorizontal;
        private float currentAngleHorizontal;

        [SerializeField]
        [Range(20, 90)]
        private float orbitAngleVertical = 50f;
        private float currentAngleVertical;

        [Header("Smooth movement")]
		[SerializeField] private bool smoothFollow = true;
		[SerializeField] private float cameraTrackingSmooth = 0.3f;
		[SerializeField] private float targetDirectionAdvance = 1f;
		Vector3 cameraVelocity;
		Vector3 cameraTargetPos;

		[Header("Camera shake")]
		[SerializeField] private float shakeDisplacement = 0.2f;
		[SerializeField] private float shakeSpeed = 25f;
		float angleX;
		float angleY;
		private float rotationPhase;
		private float _shakeTimer;

		#endregion

		#region Public methods
		private void Start()
		{
            currentAngleHorizontal = orbitAngleHorizontal;
            currentAngleVertical = orbitAngleVertical;
            currentDistance = orbitDistance;

            OriginalOrbitDistance = orbitDistance;

			// Random start shake state:
			angleX = UnityEngine.Random.value * 2f * Mathf.PI;
			angleY = UnityEngine.Random.value * 2f * Mathf.PI;
			rotationPhase = 0f;

			if (Application.isPlaying)
			{
				if (AvatarNavigator.HasInstance)
				{
					if (target == null)
					{
						target = AvatarNavigator.Instance.transform;
						Debug.LogWarning("Map Camera now targeting avatar, should set it in the scene though!");
					}
					if(avatarNavMeshAgent == null)
					{
						avatarNavMeshAgent = AvatarNavigator.Instance.GetComponent<NavMeshAgent>();
						Debug.LogWarning("Map Camera found avatar nav mesh agent, should set it in the scene though!");
					}
				}

				// Snaps to the target: cameraTargetPos starts at zero, so smoothing here would
				// sweep the camera in from the world origin.
				UpdateCamera(false);
			}
		}

		/// <summary>
		/// Only the current distance jumps; LerpCameraValues then eases it back toward
		/// orbitDistance over later frames.
		/// </summary>
		public void OverrideOrbitDistance(float dist)
		{
            currentDistance = dist;
		}

		private void LateUpdate()
		{
			// Outside play mode the camera snaps rather than smooths, so scene edits show the
			// exact framing.
			UpdateCamera(Application.isPlaying);
		}
		#endregion

		#region Update logic

		private void UpdateCamera(bool smoothly)
		{
			if (target != null)
			{
				float currentVerticalAngle, currentHorizontalAngle, currentOrbitDistance;

				LerpCameraValues(out currentVerticalAngle, out currentHorizontalAngle, out currentOrbitDistance);

				Vector3 navigatorVelocity = Vector3.zero;

				if (avatarNavMeshAgent != null)
				{
					navigatorVelocity = avatarNavMeshAgent.velocity;
				}

				// The focus leads the avatar by its velocity times targetDirectionAdvance: moving
				// at (4,0,0) with advance 1 puts the focus 4 units ahead.
				Vector3 adjustableTargetPos = target.position + targetOffset + (navigatorVelocity*targetDirectionAdvance);
				Quaternion orientation = Quaternion.Euler(currentVerticalAngle, currentHorizontalAngle, 0);

				if (smoothFollow && smoothly)
				{
					cameraTargetPos = Vector3.SmoothDamp(cameraTargetPos, adjustableTargetPos, ref cameraVelocity, cameraTrackingSmooth);
				}
				else
				{
					cameraTargetPos = adjustableTargetPos;
					// Zeroing the velocity keeps a later SmoothDamp from resuming with stale
					// momentum after a snap.
					cameraVelocity = Vector3.zero;
				}
				// The camera sits currentOrbitDistance back along the orbit rotation's forward
				// axis, so a 50 degree pitch puts it above and behind the focus, looking down.
				Vector3 currentPos = cameraTargetPos + orientation * new Vector3(0, 0, -currentOrbitDistance);

				if(ShakeTimer > 0f)
				{
					ApplyCameraShake(ref currentPos, ref orientation);
				}

				base.transform.rotation = orientation;
				base.transform.position = currentPos;
			}
		}

		private void ApplyCameraShake(ref Vector3 pos, ref Quaternion rotation)
		{
			angleX +=  Time.deltaTime * shakeSpeed;
			angleY += Time.deltaTime * shakeSpeed;
			rotationPhase += Time.deltaTime * shakeSpeed * 0.5f;

			ShakeTimer -= Time.deltaTime;
			if(ShakeTimer < 0f)
			{
				ShakeTimer = 0f;
				return;
			}

			float scale = Mathf.Min(ShakeTimer, 1f);

			// Offsets run along world X and Y, not the camera's axes: with shakeDisplacement 0.2
			// and 0.5 s left, each axis swings by at most 0.1.
			float addX = Mathf.Sin(angleX) * shakeDisplacement * scale;
			float addY = Mathf.Cos(angleY) * shakeDisplacement * scale;
			const float SHAKE_ROTATION = 0.5729578f;
			rotation.eulerAngles += new Vector3( 0, 0, Mathf.Sin(rotationPhase) * SHAKE_ROTATION * scale);
			pos += new Vector3(addX, addY, 0f);
		}

        private void LerpCameraValues(out float verAngle, out float horAngle, out float distance)
        {
            verAngle = currentAngleVertical;
            horAngle = currentAngleHorizontal;
                      
            if (orbitAngleVertical < currentAngleVertical)
            {
                // Each frame moves the angle by the remaining gap times deltaTime: current 50,
                // target 30 and deltaTime 0.02 give 50 - 20*0.02 = 49.6, an exponential ease.
                verAngle = Mathf.Min(verAngle + (orbitAngleVertical - currentAngleVertical) * Time.deltaTime * 1f, currentAngleVertical);
            }
            else
            {
                verAngle = Mathf.Max(verAngle + (orbitAngleVertical - currentAngleVertical) * Time.deltaTime * 1f, currentAngleVertical);
            }

            if (orbitAngleHorizontal < currentAngleHorizontal)
            {
                horAngle = Mathf.Min(horAngle + (orbitAngleHorizontal - currentAngleHorizontal) * Time.deltaTime * 1f, currentAngleHorizontal);
            }
            else
            {
                horAngle = Mathf.Max(horAngle + (orbitAngleHorizontal - currentAngleHorizontal) * Time.deltaTime * 1f, currentAngleHorizontal);
            }

            currentAngleVertical = verAngle;
            currentAngleHorizontal = horAngle;

            distance = currentDistance;
            if (orbitDistance < currentDistance)
            {
                // Distance eases the same way at 0.75 of that rate: from 20 toward 15 at deltaTime
                // 0.02, 20 - 5*0.02*0.75 = 19.925.
                distance = Mathf.Min(distance + (orbitDistance - currentDistance) * Time.deltaTime * 0.75f, currentDistance);
            }
            else
            {
                distance = Mathf.Max(distance + (orbitDistance - currentDistance) * Time.deltaTime * 0.75f, currentDistance);
            }
            currentDistance = distance;
        }

        #endregion
    }
}
