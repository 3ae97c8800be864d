/*
 * Abstract base for node-type components: each subclass reports its NodeType and defines its own
 * byte save format, OnActivate invokes onActivate when it is set, and PostponeLevelCreation
 * defaults to false.
 */
using System;
using QuateVia.adventuremap.serialization;
using UnityEngine;
using UnityEngine.Events;

namespace QuateVia.adventuremap {

	/// <summary>
	/// Base component for different node types.
	/// </summary>
	public abstract class MapNodeState : SaveableScript {
		
		public abstract NodeType Type { get; }

		public UnityEvent onActivate;

		public abstract override byte[] SerializeBytes();
		public abstract override void DeserializeBytes(byte[] bytes);

		public virtual void OnActivate() {
			if (onActivate != null) {
				onActivate.Invoke();
			}
		}

		public virtual bool PostponeLevelCreation() {
			return false;
		}
	}
}
