/*
 * A map node takes its Type from an attached MapNodeState, or EmptyNode when none is attached.
 * Registering adds it to the map's node manager. Unregistering removes it from the node manager
 * and, only during play, first deletes all paths that touch it.
 */
using System;
using QuateVia.adventuremap.serialization;
using UnityEngine;

namespace QuateVia.adventuremap {
	
	[DisallowMultipleComponent]
	[SelectionBase]
	[ExecuteInEditMode]
	public class MapNode : SaveableMapObject {

		public NodeType Type {
			get {
				MapNodeState state = GetComponent<MapNodeState>();
				if (state != null) {
					return state.Type;
				}
				return NodeType.EmptyNode;
			}
		}

		internal override void RegisterToMap() {
			base.RegisterToMap();
			ParentMap.NodeManager.RegisterMapNode(this);
		}

		protected override void UnregisterFromMap() {
            // delete path also
            if (Application.isPlaying) {
                ParentMap.PathManager.RemoveAllPathsForNode(mapObjectID);
            }

            ParentMap.NodeManager.UnregisterMapNode(this);
			base.UnregisterFromMap();
		}
	}
}
