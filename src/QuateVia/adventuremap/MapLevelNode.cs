/*
 * A level node on the adventure map plays a one-time pop-up tween when it appears and opens a
 * radial menu built from three requested level choices. After its level is completed, it shrinks
 * away with an optional sound and particle effect. It registers with the node manager in Start,
 * then unregisters and stops any tweens it still holds in OnDestroy. It blocks paths until
 * UnblockPath removes it from the saved map, destroys it and cancels the pending completion event.
 * Its save data records whether the appear animation ran and the two node IDs of its owner path.
 */
using Prime31.GoKitLite;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using QuateVia.adventuremap.serialization;
using QuateVia.levels;
using QuateVia.sound;
using UnityEngine;
using UnityEngine.AI;

namespace QuateVia.adventuremap {

	[DisallowMultipleComponent]
	[RequireComponent(typeof(MapObjectClickable))]
	public class MapLevelNode : MapNodeState, IPathBlockingObject {
        public const int LEVEL_CHOICES_TO_REQUEST = 3;
        public const float LEVEL_EFFECT_DELAY = 0.25f;

        [Header("Level node")]
		private bool appearAnimPlayed = false;
        /// <summary>
        /// Tween IDs from GoKitLite; zero means no tween was started, so OnDestroy skips stopping
        /// it.
        /// </summary>
        private int scaleTweenID = 0;
        private int moveTweenID = 0;
        private int shadowTweenID = 0;

        [Header("Level complete effect")]
		[SerializeField]
        private ParticleSystem levelCompleteEffect = null;

        [SerializeField]
        private AudioClip levelCompleteSound = null;
        [SerializeField]
        private float destroyAfterSeconds = 1f;

		private EventScheduler.ScheduledEvent levelCompleteEvent;

		public override NodeType Type { get { return NodeType.LevelNode; } }

		/// <summary>
		/// Node IDs at each end of the owning path, written by SerializeBytes; both are zero until
		/// set or loaded.
		/// </summary>
		private int ownerPathNodeA = 0;
		private int ownerPathNodeB = 0;

		public MapPath OwnerPath {
			// Looks the path up through the path manager on every read rather than caching it;
			// yields null when no AdventureMap instance exists.
			get {
				MapPath path = null;
				if (AdventureMap.HasInstance) {
					path = AdventureMap.Instance.PathManager.GetPathBetween(ownerPathNodeA, ownerPathNodeB);
				}
				return path;
			}
			set {
				ownerPathNodeA = value.fromID;
				ownerPathNodeB = value.toID;
			}
		}

		void Start() {
			MapBillboard billboard = GetComponent<MapBillboard>();
            // The flag is part of the save data, so a node whose loaded data has it set skips the
            // pop-up.
            if (!appearAnimPlayed) {
                // Billboard and shadow grow from 0.01 scale to their current scale over 1 s with a
                // back ease-out overshoot, while the billboard rises 2 units into place over 0.7
                // s.
                scaleTweenID = GoKitLite.instance.scaleFrom(billboard.billboard, 1f, new Vector3(0.01f, 0.01f, 0.01f)).setEaseFunction(GoKitLiteEasing.Back.EaseOut).getId();
                shadowTweenID = GoKitLite.instance.scaleFrom(billboard.shadow.transform, 1f, new Vector3(0.01f, 0.01f, 0.01f)).setEaseFunction(GoKitLiteEasing.Back.EaseOut).getId();
                moveTweenID = GoKitLite.instance.localPositionFrom(billboard.billboard, 0.7f, billboard.billboard.localPosition + new Vector3(0f, -2f, 0f)).setEaseFunction(GoKitLiteEasing.Back.EaseOut).getId();
                appearAnimPlayed = true;
            }

			if (AdventureMap.HasInstance) {
				AdventureMap.Instance.NodeManager.RegisterLevelStarNode(this);
			}
		}

		void OnDestroy() {
			if (AdventureMap.HasInstance) {
				AdventureMap.Instance.NodeManager.UnregisterLevelStarNode(this);
			}
            if (GoKitLite.HasInstance)
            {
                if (scaleTweenID != 0)
                {
                    GoKitLite.instance.stopTween(scaleTweenID);
                }
                if (shadowTweenID != 0)
                {
                    GoKitLite.instance.stopTween(shadowTweenID);
                }
                if (moveTweenID != 0)
                {
                    GoKitLite.instance.stopTween(moveTweenID);
                }
            }
        }

		public void ShowLevelMenu() {
			if (!AdventureMapLevelSelector.HasInstance) {
				Debug.LogError("No AdventureMapLevelSelector!");
				return;
			}
			// Choosing a level in the radial menu starts it through the level selector, with this
			// node passed as its origin.
			var levels = AdventureState.Instance.GetNextPlayLevels(LEVEL_CHOICES_TO_REQUEST);
			if (levels != null && levels.Count > 0) {
				AdventureMapLevelSelector.Instance.radialLevelMenu.PresentLevels(levels, (GameLevel nextLevel) => {
					AdventureMapLevelSelector.Instance.StartLevelNode(nextLevel, this);
				}, transform.position, AdventureMap.Instance.MapCamera);
			} else {
				Debug.LogError("No available levels to play?");
			}
		}

		/// <summary>
		/// Disables clicking at once so the node cannot be reopened, then runs the effects
		/// LEVEL_EFFECT_DELAY (0.25 s) later.
		/// </summary>
		internal void OnLevelComplete() {
			MapBillboard billboard = GetComponent<MapBillboard>();
            MapObjectClickable clickable = GetComponent<MapObjectClickable>();
            if (clickable != null)
            {
                clickable.enabled = false;
            }

			// The returned event is kept so UnblockPath can cancel it if the node is removed
			// before it fires.
			levelCompleteEvent = EventScheduler.Instance.ScheduleEvent(() => {
                // Reuses scaleTweenID so OnDestroy can stop this shrink; with the 0.1 s tween
                // delay it starts about 0.35 s after completion and lasts 0.5 s.
                scaleTweenID = GoKitLite.instance.scaleTo(transform, 0.5f, new Vector3(0.001f, 0.001f, 0.001f)).setDelay(0.1f).setEaseFunction(GoKitLiteEasing.Back.EaseIn).getId();

                if (levelCompleteSound != null) {
                    SoundEngine.Instance.Play(levelCompleteSound);
                }
                if (levelCompleteEffect != null) {
                    var effect = Instantiate(levelCompleteEffect);
                    // The effect is placed at the billboard and is destroyed destroyAfterSeconds
                    // later.
                    effect.transform.position = billboard.billboard.position;
                    Destroy(effect.gameObject, destroyAfterSeconds);
                }
            }, LEVEL_EFFECT_DELAY);
        }

		/// <summary>
		/// Disables the nav mesh obstacle so agents can pass, deletes this object from the map's
		/// saved objects by its ID and destroys the GameObject.
		/// </summary>
		public void UnblockPath() {

			NavMeshObstacle navMeshObstacle = GetComponent<NavMeshObstacle>();
			if (navMeshObstacle != null) {
				navMeshObstacle.enabled = false;
			}
			var identifiableMapObject = GetComponent<SaveableMapObject>();
			identifiableMapObject.ParentMap.DeleteMapObject(identifiableMapObject.mapObjectID);
			Destroy(gameObject);
			// Unity defers Destroy to the end of the frame, so cancelling here still works; the
			// field is then cleared to its default value.
			EventScheduler.Instance.RemoveScheduledEvent(levelCompleteEvent);
			levelCompleteEvent = default(EventScheduler.ScheduledEvent);
		}

		public bool BlocksPathUntilActivated() {
			return true;
		}

		/// <summary>
		/// Unlike the MapNodeState default of false.
		/// </summary>
		public override bool PostponeLevelCreation() {
			return true;
		}

		/// <summary>
		/// Layout: version byte 1, appearAnimPlayed as one byte, then the two owner path IDs as
		/// 4-byte ints, 10 bytes in all.
		/// </summary>
		public override byte[] SerializeBytes() {
			using (var memoryStream = new MemoryStream()) {
				using (var writer = new BinaryWriter(memoryStream)) {
					writer.Write( (byte) 1); // version
					writer.Write(appearAnimPlayed);
					writer.Write(ownerPathNodeA);
					writer.Write(ownerPathNodeB);
				}
				return memoryStream.ToArray();
			}
		}

		public override void DeserializeBytes(byte[] bytes) {
			// Reset first so older data that lacks the IDs leaves none from a previous load.
			ownerPathNodeA = ownerPathNodeB = 0;
			// Single-byte data holds only the appear flag, where 1 means played.
			if (bytes.Length == 1) {
				// backwards compatibility
				appearAnimPlayed = bytes[0] == (1);
				return;
			}
			using (var memoryStream = new MemoryStream(bytes)) {
				using (BinaryReader reader = new BinaryReader(memoryStream)) {
					int version = reader.ReadByte();
					appearAnimPlayed = reader.ReadBoolean();
					// Version 0 data ends after the flag; version 1 and above also carries the two
					// path IDs.
					if (version >= 1) {
						ownerPathNodeA = reader.ReadInt32();
						ownerPathNodeB = reader.ReadInt32();
					}
				}
			}
		}
	}
}
