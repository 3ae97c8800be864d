/*
 * A portal node sends the player, through the level selector, to the previous map when its type is
 * Start and to the next map otherwise, passing its own position. SetPortalType shows only the
 * visual that matches the type, so Random shows neither. Its save data is a single byte holding
 * the portal type. On load, an active Start portal deactivates itself when the map history has no
 * earlier map.
 */
using QuateVia.adventuremap.serialization;
using UnityEngine;

namespace QuateVia.adventuremap {
	
	[DisallowMultipleComponent]
	public class MapPortalNode : MapNodeState {

		public enum PortalType {
			Random, Start, End
		}

		[Header("Portal node")]
		public PortalType portalType = PortalType.Random;

		[SerializeField]
		private GameObject startPortalVisuals = null;
		[SerializeField]
		private GameObject endPortalVisuals = null;

		public override NodeType Type { get { return NodeType.PortalNode; } }

		void Start() {
			SetPortalType(portalType);
		}

		public override void OnActivate() {
			if (!AdventureMapLevelSelector.HasInstance) {
				Debug.LogError("Couldn't find adventure map level selector!?");
				return;
			}
			// Both Random and End portals go forward.
			if(portalType == PortalType.Start) {
				// go to previous map
				AdventureMapLevelSelector.Instance.GotoPreviousMap(transform.position);
			} else {
				// go to next / random map
				AdventureMapLevelSelector.Instance.GotoNextMap(transform.position);
			}
		}

		public override bool PostponeLevelCreation() {
			return true;
		}

		public void SetPortalType(PortalType type) {
			portalType = type;
			if (startPortalVisuals != null) {
				startPortalVisuals.SetActive(type == PortalType.Start);
			}
			if (endPortalVisuals != null) {
				endPortalVisuals.SetActive(type == PortalType.End);
			}
		}

		public override byte[] SerializeBytes() {
			// The enum value as one byte: Random 0, Start 1, End 2.
			return new byte[1] { (byte)portalType };
		}

		public override void DeserializeBytes(byte[] bytes) {
			// Only the first byte is read.
			SetPortalType((PortalType)bytes[0]);

			if (gameObject.activeSelf && portalType == PortalType.Start && !AdventureState.Instance.HasEarlierMapHistory) {
				if (Game.IsDebugBuild) { Debug.Log("Deactivating portal " + gameObject + ", no earlier maps in map history.."); }
				gameObject.SetActive(false);
			}
        }
	}
}
