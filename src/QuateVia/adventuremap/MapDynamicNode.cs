/*
 * Forwards clicks from a child MapObjectClickable to MapNodeManager.NodeActivated with this node;
 * without such a child, clicks on the node do nothing.
 */
using QuateVia.adventuremap.serialization;
using UnityEngine;
using UnityEngine.Events;

namespace QuateVia.adventuremap {

	[DisallowMultipleComponent]
	[SelectionBase]
	public class MapDynamicNode : DynamicMapObject {

		void Start() {
			MapObjectClickable clickable = GetComponentInChildren<MapObjectClickable>();
			if (clickable != null) {
				clickable.onClick.AddListener(() => {
					MapNodeManager.NodeActivated(this);
				});
			}
		}
	}
}
